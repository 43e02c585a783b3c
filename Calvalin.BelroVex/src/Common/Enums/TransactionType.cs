namespace Calvalin.BelroVex.Common.Enums
{
    /// <summary>
    /// Возможные типы транзакций
    /// </summary>
    public enum TransactionType
    {
        /// <summary>
        /// Charge is an outgoing transaction, Income an incoming one.
        /// </summary>
        Charge,
        Income,
    }
}
