namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    /// <summary>
    /// First step of a bank-wire withdrawal from AccountName to the bank account given here.
    /// </summary>
    public class WithdrawBankwireData : BankwireData
    {
        public string BankName { get; set; }
        public string Swift { get; set; }
        public string BankAccount { get; set; }
    }
}
