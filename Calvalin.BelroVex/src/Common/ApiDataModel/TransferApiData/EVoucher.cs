/*
 * Describes one e-voucher: its identifier, code, amount, currency and order time as Unix seconds,
 * plus one-line display text.
 */
using System;
using BelroVex.Common.Resources;
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class EVoucher
    {
        public string Id { get; set; }
        public string Num { get; set; }

        [IgnoreValidation]
        public string Number
        {
            // The identifier may come in either field, and Id takes priority when both are set.
            get { return Id ?? Num; }
        }

        public string Code { get; set; }
        public decimal Amount { get; set; }
        public long Ordered { get; set; }
        public AccountCurrency Currency { get; set; }

        [IgnoreValidation]
        public DateTime OrderedDateTime
        {
            // Ordered is read as seconds since the Unix epoch and turned into a UTC time.
            get { return TimeManager.GetGmtDateTime(Ordered); }
        }

        public override string ToString()
        {

            // Collapses the resource text onto one line, but in a single pass, so three spaces in
            // a row still end up as two.
            return String.Format(Strings.Code, Number, Code).Replace("\n", " ").Replace("  ", " ");
        }
    }
}
