namespace Calvalin.BelroVex.Common.Enums
{
    /// <summary>
    /// None is 0, so an unset or unparsed status reads as None.
    /// </summary>
    public enum TicketStatus
    {
        /// <summary>
        /// Пустое значение, возможно только в случае клиентских ошибок интеграции.
        /// </summary>
        None = 0,

        /// <summary>
        /// Открыт
        /// </summary>
        Opened = 1,

        /// <summary>
        /// Закрыт
        /// </summary>
        Closed = 2,

        Close = Closed,
    }
}
