/*
 * Response for a bank wire deposit query: a fee and the exchangers available.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class PreDepositBankwire : ApiResponse
    {
        public decimal Fee { get; set; }
        public List<Exchanger> Exchangers { get; set; }
    }
}
