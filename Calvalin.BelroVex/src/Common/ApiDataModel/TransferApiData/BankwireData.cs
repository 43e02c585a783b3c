using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    /// <summary>
    /// What both bank-wire forms send: the wallet account, the amount and the two countries.
    /// </summary>
    public abstract class BankwireData
    {
        public string AccountName { get; set; }
        public decimal Amount { get; set; }
        public Country BankCountry { get; set; }
        public Country UserCountry { get; set; }
    }
}
