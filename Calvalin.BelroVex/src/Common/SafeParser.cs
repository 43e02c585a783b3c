using System.Globalization;

namespace Calvalin.BelroVex.Common
{
    /// <summary>
    /// Amount text in and out, whatever the device culture.
    /// </summary>
    public static class SafeParser
    {
        /// <summary>
        /// Takes a dot or a comma as the decimal separator. Throws FormatException for text that
        /// is no number and OverflowException for one too large for decimal.
        /// </summary>
        public static decimal DecimalParse(this string value)
        {
            return decimal.Parse(value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        public static string DottedString(this decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
