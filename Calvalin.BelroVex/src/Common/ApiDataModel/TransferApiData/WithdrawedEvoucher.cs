/*
 * Response to an e-voucher withdrawal, holding the fee, a card number code, an operation id and
 * possibly the issued voucher. ToString picks between two localized templates, depending on
 * whether a voucher is present.
 */
using System;
using BelroVex.Common.Resources;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class WithdrawedEVoucher : ApiResponse
    {
        public decimal Fee { get; set; }
        public int CodeCardNumber { get; set; }
        public string OperationId { get; set; }
        public EVoucher EVoucher { get; set; }

        public override string ToString()
        {
            // When a voucher is present, it is shown through its own ToString, and CodeCardNumber
            // is left out.
            if (EVoucher != null)
            {
                return String.Format(Strings.Fee_neVoucher, Fee, EVoucher);
            }
            else
            {
                return String.Format(Strings.Fee_CodeCardNumber, Fee, CodeCardNumber);
            }
        }
    }
}
