/*
 * Response carrying a single fee amount as a decimal value.
 */
using System;

namespace Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData
{
    public class PaymentFee : ApiResponse
    {
        public Decimal Fee { get; set; }
    }
}
