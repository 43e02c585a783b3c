/*
 * Response that converts a rate map keyed by strings into Rates keyed by ExchangeDirection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.ExchangeApiData
{
    public class ExchangeRatesData : ApiResponse
    {
        public Dictionary<string, double> ExchangeRates 
        {
            set
            {
                // A null map clears Rates rather than throwing.
                if(value == null)
                {
                    Rates = null;
                    return;
                }

                // Unparsable keys are dropped, not thrown; "usd_eur" matches Usd_Eur because case
                // is ignored.
                Rates = value.Select(x => new
                {
                    Direction = ParseDirection(x.Key),
                    Rate = x.Value,
                }).Where(x => x.Direction != null).ToDictionary(x => x.Direction.Value, x => x.Rate);
            }
        }
       
        public Dictionary<ExchangeDirection, double> Rates { get; private set; }

        private ExchangeDirection? ParseDirection(string source) 
        {
            ExchangeDirection res;
            // TryParse also accepts numeric strings, so key "1" maps to Usd_Gold.
            if(Enum.TryParse(source, true, out res))
                return res;
            return null;
        }
    }
}
