/*
 * Response holding the list of partners.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class PartnerList : ApiResponse
    {
        public List<Partner> Partners { get; set; }
    }
}
