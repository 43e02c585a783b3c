using System.Xml.Serialization;

namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    /// <summary>
    /// Session after login: the sid sent with every later request, the member's data and whether
    /// PIN codes must still be confirmed.
    /// </summary>
    public class LoginProcess : ApiResponse
    {
        [XmlElement] public string Sid { get; set; }
        [XmlElement] public User User { get; set; }
        [XmlElement] public bool NeedSmsCode { get; set; }
        [XmlElement] public bool NeedEmailCode { get; set; }
    }
}
