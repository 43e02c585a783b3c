/*
 * Response wrapping a plain list of Payee records.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData
{
    public class PayeeList : ApiResponse
    {
        public List<Payee> Payees { get; set; }
    }
}
