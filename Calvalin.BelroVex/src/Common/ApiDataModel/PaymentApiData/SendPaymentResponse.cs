/*
 * Response holding a code card number and an operation identifier string.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData
{
    public class SendPaymentResponse : ApiResponse
    {
        public int CodeCardNumber { get; set; }

        public string OperationId { get; set; }
    }
}
