/*
 * XML-serializable payment summary. AmountWithFee is computed on read and left out of the XML, so
 * it always equals the stored parts; for example, Amount 100 and Fee 1.5 give 101.5.
 */
using System;
using System.Xml.Serialization;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;

namespace BelroVex.UI
{
    [Serializable]
    public class PaymentConfirmContent
    {
        [XmlElement]
        public Account FromAccount;

        [XmlElement]
        public string ToAccount;

        [XmlElement]
        public decimal Amount;

        [XmlElement]
        public decimal Fee;

        [XmlIgnore]
        public decimal AmountWithFee => Amount + Fee;
    }
}
