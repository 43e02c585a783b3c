namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    /// <summary>
    /// First step of a bank-wire deposit into AccountName.
    /// </summary>
    public class DepositBankwireData : BankwireData
    {
    }
}
