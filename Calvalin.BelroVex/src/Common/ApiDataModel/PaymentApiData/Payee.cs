/*
 * Payee record with name, account and contact fields; ToString returns Name so lists display it.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData
{
    public class Payee
    {
        public string Name { get; set; }
        public string Account { get; set; }
        public string Email { get; set; }
        public string PhoneFax { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
