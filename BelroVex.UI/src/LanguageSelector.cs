/*
 * Maps the app's Language values to locale codes, .NET culture names and native display names, and
 * switches the app's language. ChangeLanguage sets Java's default locale, updates the context's
 * resource configuration, and sets the calling thread's culture and UI culture. GetCurrentLanguage
 * and IsRtl go the other way and read a language back from a culture name. The display-name
 * methods convert between Language values and the strings shown to users. Those strings must stay
 * identical in all three display-name methods for the round trip to work.
 */
using Android.Content;
using Android.Content.Res;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.Enums;
using Java.Util;
using System.Globalization;
using System.Threading;

namespace BelroVex.UI
{
    public static class LanguageSelector
    {
        /// <summary>
        /// English, or any value not matched below, keeps the en and en-US defaults.
        /// </summary>
        public static void ChangeLanguage(Context context, Language language)
        {
            // The two-letter code is for Android's Locale, and the culture name is for .NET
            // formatting and culture lookups.
            string local = "en";
            string culture = "en-US";
            // These are separate ifs rather than else-ifs. Each value matches at most one branch,
            // so the last match wins only in the sense that no other can match.
            if (language == Language.Deutsch)
            {
                local = "de";
                culture = "de-DE";
            }
            if (language == Language.Greek)
            {
                local = "el";
                culture = "el-GR";
            }
            if (language == Language.Chinese)
            {
                local = "zh";
                culture = "zh-CN";
            }
            if (language == Language.Japanese)
            {
                local = "ja";
                culture = "ja-JP";
            }
            if (language == Language.Korean)
            {
                local = "ko";
                culture = "ko-KR";
            }
            if (language == Language.Spanish)
            {
                local = "es";
                culture = "es-ES";
            }
            if (language == Language.French)
            {
                local = "fr";
                culture = "fr-FR";
            }
            if (language == Language.Russian)
            {
                local = "ru";
                culture = "ru-RU";
            }
            if (language == Language.Ukrainian)
            {
                local = "uk";
                culture = "uk-UA";
            }
            if (language == Language.Italian)
            {
                local = "it";
                culture = "it-IT";
            }
            if (language == Language.Portuguese)
            {
                local = "pt";
                culture = "pt-PT";
            }
            if (language == Language.Arabic)
            {
                local = "ar";
                culture = "ar-AE";
            }
            if (language == Language.Persian)
            {
                local = "fa";
                culture = "fa-IR";
            }
            if (language == Language.Thai)
            {
                local = "th";
                culture = "th-TH";
            }
            if (language == Language.Indonesian)
            {
                local = "id";
                culture = "id-ID";
            }
            if (language == Language.Malaysian)
            {
                local = "ms";
                // Malaysian uses the neutral culture name "ms", with no region.
                culture = "ms";
            }
            if (language == Language.Turkish)
            {
                local = "tr";
                culture = "tr-TR";
            }
            if (language == Language.Polish)
            {
                local = "pl";
                culture = "pl-PL";
            }
            if (language == Language.Romanian)
            {
                local = "ro";
                culture = "ro-RO";
            }
            if (language == Language.Hindi)
            {
                local = "hi";
                culture = "hi-IN";
            }
            if (language == Language.Urdu)
            {
                local = "ur";
                // Urdu also uses a neutral culture name, "ur". For example, GetCurrentLanguage
                // later reads "ur" back as Urdu, so IsRtl returns true.
                culture = "ur";
            }
            if (language == Language.Vietnamese)
            {
                local = "vi";
                culture = "vi-VN";
            }

            Locale loc = new Locale(local);
            // Changes Java's process-wide default locale, not just this context's.
            Locale.Default = loc;

            var configuration = new Configuration() { Locale = loc };

            // Resource strings looked up through this context afterwards come from the new locale.
            context.Resources.UpdateConfiguration(configuration, context.Resources.DisplayMetrics);

            // Only the calling thread's cultures change, so other threads keep their own culture
            // for formatting and for IsRtl.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(culture);
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
         }

        public static bool IsRtl()
        {
            // Uses the current thread's .NET culture name, not the Java locale. For example,
            // "ar-AE" gives Arabic, so the result is true.
            Language currentLanguage = GetCurrentLanguage(Thread.CurrentThread.CurrentCulture.Name);
            return currentLanguage == Language.Persian || currentLanguage == Language.Arabic || currentLanguage == Language.Urdu;
        }

        /// <summary>
        /// Only the lowercased prefix counts, so "de-DE", "DE" and "de-AT" all give Deutsch.
        /// Unknown prefixes, including "en", give English. A null input throws when ToLower is
        /// called.
        /// </summary>
        public static Language GetCurrentLanguage(string locale)
        {
            locale = locale.ToLower();

            Language result = Language.English;
            // For example, "pt-BR" also gives Portuguese, since the region part is ignored.
            if (locale.StartsWith("de")) result = Language.Deutsch;
            else if (locale.StartsWith("el")) result = Language.Greek;
            else if (locale.StartsWith("es")) result = Language.Spanish;
            else if (locale.StartsWith("fr")) result = Language.French;
            else if (locale.StartsWith("hi")) result = Language.Hindi;
            else if (locale.StartsWith("id")) result = Language.Indonesian;
            else if (locale.StartsWith("it")) result = Language.Italian;
            else if (locale.StartsWith("ja")) result = Language.Japanese;
            else if (locale.StartsWith("ko")) result = Language.Korean;
            else if (locale.StartsWith("ms")) result = Language.Malaysian;
            else if (locale.StartsWith("pl")) result = Language.Polish;
            else if (locale.StartsWith("pt")) result = Language.Portuguese;
            else if (locale.StartsWith("ro")) result = Language.Romanian;
            else if (locale.StartsWith("ru")) result = Language.Russian;
            else if (locale.StartsWith("th")) result = Language.Thai;
            else if (locale.StartsWith("tr")) result = Language.Turkish;
            else if (locale.StartsWith("uk")) result = Language.Ukrainian;
            else if (locale.StartsWith("vi")) result = Language.Vietnamese;
            else if (locale.StartsWith("zh")) result = Language.Chinese;
            else if (locale.StartsWith("ar")) result = Language.Arabic;
            else if (locale.StartsWith("fa")) result = Language.Persian;
            else if (locale.StartsWith("ur")) result = Language.Urdu;
            return result;
        }

        /// <summary>
        /// Needs an exact, case-sensitive match with the strings from
        /// GetCurrentLanguageDisplayName. Anything else, including "English", gives English.
        /// </summary>
        public static Language GetCurrentLanguageByDisplayName(string displayName)
        {
            Language result = Language.English;
            if (displayName == "Deutsch") result = Language.Deutsch;
            else if (displayName == "Ελληνικά") result = Language.Greek;
            else if (displayName == "中文") result = Language.Chinese;
            else if (displayName == "日本語") result = Language.Japanese;
            else if (displayName == "한국어") result = Language.Korean;
            else if (displayName == "Español") result = Language.Spanish;
            else if (displayName == "Français") result = Language.French;
            else if (displayName == "Русский") result = Language.Russian;
            else if (displayName == "Українська") result = Language.Ukrainian;
            else if (displayName == "Italiano") result = Language.Italian;
            else if (displayName == "Português") result = Language.Portuguese;
            else if (displayName == "العربية") result = Language.Arabic;
            else if (displayName == "فارسی") result = Language.Persian;
            else if (displayName == "ไทย") result = Language.Thai;
            else if (displayName == "Indonesia") result = Language.Indonesian;
            else if (displayName == "Malaysian") result = Language.Malaysian;
            else if (displayName == "Türkçe") result = Language.Turkish;
            else if (displayName == "Polski") result = Language.Polish;
            else if (displayName == "Român") result = Language.Romanian;
            else if (displayName == "Hindi") result = Language.Hindi;
            else if (displayName == "اردو") result = Language.Urdu;
            else if (displayName == "Vietnam") result = Language.Vietnamese;
            return result;
        }

        /// <summary>
        /// For example, Japanese gives "日本語", and passing that back to
        /// GetCurrentLanguageByDisplayName gives Japanese.
        /// </summary>
        public static string GetCurrentLanguageDisplayName(Language currentLanguage)
        {
            // English and any value not matched below give "English".
            string result = "English";
            if (currentLanguage == Language.Deutsch) result = "Deutsch";
            else if (currentLanguage == Language.Greek) result = "Ελληνικά";
            else if (currentLanguage == Language.Chinese) result = "中文";
            else if (currentLanguage == Language.Japanese) result = "日本語";
            else if (currentLanguage == Language.Korean) result = "한국어";
            else if (currentLanguage == Language.Spanish) result = "Español";
            else if (currentLanguage == Language.French) result = "Français";
            else if (currentLanguage == Language.Russian) result = "Русский";
            else if (currentLanguage == Language.Ukrainian) result = "Українська";
            else if (currentLanguage == Language.Italian) result = "Italiano";
            else if (currentLanguage == Language.Portuguese) result = "Português";
            else if (currentLanguage == Language.Arabic) result = "العربية";
            else if (currentLanguage == Language.Persian) result = "فارسی";
            else if (currentLanguage == Language.Thai) result = "ไทย";
            else if (currentLanguage == Language.Indonesian) result = "Indonesia";
            else if (currentLanguage == Language.Malaysian) result = "Malaysian";
            else if (currentLanguage == Language.Turkish) result = "Türkçe";
            else if (currentLanguage == Language.Polish) result = "Polski";
            else if (currentLanguage == Language.Romanian) result = "Român";
            else if (currentLanguage == Language.Hindi) result = "Hindi";
            else if (currentLanguage == Language.Urdu) result = "اردو";
            else if (currentLanguage == Language.Vietnamese) result = "Vietnam";
            return result;
        }

        /// <summary>
        /// Returns the same strings used by the two display-name methods, starting with English and
        /// then in their order. Any entry picked from this list maps back to its Language through
        /// GetCurrentLanguageByDisplayName.
        /// </summary>
        public static string[] GetLanguagesDisplayName()
        {
            // A new array is built on each call, so callers may change their copy.
            return
                new[]
                {
                    "English", "Deutsch", "Ελληνικά", "中文",
                    "日本語", "한국어", "Español", "Français",
                    "Русский", "Українська", "Italiano", "Português",
                    "العربية", "فارسی", "ไทย", "Indonesia",
                    "Malaysian", "Türkçe", "Polski", "Român",
                    "Hindi", "اردو", "Vietnam"
                };
        }
    }
}
