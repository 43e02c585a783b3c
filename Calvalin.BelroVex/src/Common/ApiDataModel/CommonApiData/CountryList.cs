/*
 * Response keeping countries as the raw code-to-name map and as a Country list rebuilt from it.
 */
using System;
using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.CommonApiData
{
    public class CountryList : ApiResponse
    {
        private Dictionary<string, string> _countries;

        /// <summary>
        /// Created here so the Countries setter can clear it.
        /// </summary>
        public CountryList()
        {
            CountriesList = new List<Country>();
        }

        public Dictionary<string, string> Countries
        {
            get { return _countries; }
            set
            {
                _countries = value;
                // Clearing keeps the list matching the latest map; key "7" becomes CountryCode 7,
                // while a non-numeric key throws FormatException partway through.
                CountriesList.Clear();
                foreach (var country in value)
                {
                    CountriesList.Add(new Country
                        {
                            CountryCode = Int32.Parse(country.Key),
                            Name = country.Value
                        });
                }
            }
        }

        [IgnoreValidation]
        public List<Country> CountriesList { get; private set; }
    }
}
