using System;
using Calvalin.Logging;

namespace Calvalin.BelroVex.Common.ApiDataModel
{
    public static class TimeManager
    {
        /// <summary>
        /// Unix epoch with UTC kind, so times derived from it stay in UTC.
        /// </summary>
        private static readonly DateTime UnixTimeStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts a Unix timestamp in seconds to a UTC date and time.
        /// </summary>
        public static DateTime GetGmtDateTime(long unixTime)
        {
            return UnixTimeStart.AddSeconds(unixTime);
        }
    }
}
