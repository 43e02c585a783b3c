/*
 * Reads a value saved under one key, checking an optional Bundle first and then the Intent's
 * string extras. A usable Bundle value always wins, so restored state overrides the launching
 * Intent. The string form falls back to "" and the decimal form falls back to 0.
 */
using System.Text;
using Android.Content;
using Android.OS;
using Calvalin.Logging;

namespace BelroVex.UI
{
    static class BundleExtensions
    {
        public static string GetSavedString(this Intent intent, string id, Bundle bundle = null)
        {
            string result = "";
            if (bundle != null)
            {
               result = bundle.GetString(id);
            }
            var intentResult = intent.GetStringExtra(id);
            // An empty or null Bundle value falls through to the Intent extra, which must also be
            // non-empty to be returned.
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            if (!string.IsNullOrEmpty(intentResult))
            {
                return intentResult;
            }
            return "";
        }

        public static decimal GetSavedDecimal(this Intent intent, string id, Bundle bundle = null)
        {
            string bundleResult = "";
            if (bundle != null)
            {
                bundleResult = bundle.GetString(id);
            }

            var intentResult = intent.GetStringExtra(id);

            decimal resultDecimal;
            // TryParse on a null or empty string fails without throwing, so a missing Bundle entry
            // falls through to the Intent. Parsing follows the current culture; for example, a
            // Bundle holding "abc" and an Intent holding "12.5" returns 12.5.
            if (decimal.TryParse(bundleResult, out resultDecimal))
            {
                return resultDecimal;
            }
            if (decimal.TryParse(intentResult, out resultDecimal))
            {
                return resultDecimal;
            }
            return 0;
        }
    }
}
