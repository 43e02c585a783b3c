/*
 * Response holding the list of e-vouchers the user has ordered.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class OrderedEVouchers : ApiResponse
    {
        public List<EVoucher> EvoucherList { get; set; }
    }
}
