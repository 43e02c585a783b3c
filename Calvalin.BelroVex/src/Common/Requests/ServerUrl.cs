namespace Calvalin.BelroVex.Common.Requests
{
    /// <summary>
    /// Содержит в себе все возможные урлы для всех существующих серверов
    /// </summary>
    public static class ServerUrl
    {
        /// <summary>
        /// Корень для всех серверов
        /// </summary>
        public static readonly string BaseUrl = System.Environment.GetEnvironmentVariable("BELROVEX_SERVER_URL") ?? "https://wallet.example/acct/m/";

        /// <summary>
        /// Сервер пользователя
        /// </summary>
        public const string User = "user_";

        /// <summary>
        /// Сервер обратной связи
        /// </summary>
        public const string Support = "support_";

        /// <summary>
        /// Сервер платежей
        /// </summary>
        public const string Payment = "payment_";

        /// <summary>
        /// Сервер обмена
        /// </summary>
        public const string Exchange = "exchange_";

        /// <summary>
        /// Сервер перечислений
        /// </summary>
        public const string Transfer = "transfer_";

        /// <summary>
        /// Сервер общих данных
        /// </summary>
        public const string Common = "common_";
    }
}
