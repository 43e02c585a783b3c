using System;
using System.Xml.Serialization;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    /// <summary>
    /// Информация о заказе.
    /// </summary>
    [Serializable]
    public class Order
    {
        /// <summary>
        /// идентификатор заказа
        /// </summary>
        [XmlElement]
        public long Id { get; set; }

        /// <summary>
        /// минимальная сумма пополнения счёта
        /// </summary>
        [XmlElement]
        public string MinAmount { get; set; }

        /// <summary>
        /// срок оплаты счёта
        /// </summary>
        [XmlElement]
        public DateTime SendBefore { get; set; }
    }
}
