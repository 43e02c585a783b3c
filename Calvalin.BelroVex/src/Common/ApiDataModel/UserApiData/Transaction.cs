using System;

namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    /// <summary>
    /// One history entry; Date is a Unix timestamp and a negative Amount is a charge.
    /// </summary>
    public class Transaction
    {
        public long Id { get; set; }
        public string AccountName { get; set; }
        public double Amount { get; set; }
        public long Date { get; set; }
        public string Place { get; set; }

        [IgnoreValidation]
        public DateTime DateTime
        {
            get { return TimeManager.GetGmtDateTime(Date); }
        }
    }
}
