/*
 * Response holding a captcha session id and image URL, joined into one URL carrying a sid
 * parameter.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    public class UserCaptcha : ApiResponse
    {
        public string Sid { get; set; }

        public string CaptchaUrl { get; set; }

        public string FullCaptchaUrl
        {
            get
            {
                if (CaptchaUrl == null || Sid == null)
                {
                    return null;
                }

                // An existing query string decides the separator: "x?a=1" with Sid "5" gives
                // "x?a=1&sid=5", while "x" gives "x?sid=5".
                var separator = CaptchaUrl.Contains("?") ? "&" : "?";
                return CaptchaUrl + separator + "sid=" + Sid;
            }
        }
    }
}
