/*
 * Country with a name and numeric code; ToString yields Name so lists display it.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.CommonApiData
{
    public class Country
    {
        public string Name { get; set; }
        public int CountryCode { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
