using System.Xml.Serialization;
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel
{
    /// <summary>
    /// Base of every server response. StatusCode is the raw code the server sends; Status reads
    /// and writes the same value as ResponseStatus.
    /// </summary>
    public class ApiResponse
    {
        public int StatusCode { get; set; }

        [XmlIgnore]
        [IgnoreValidation]
        public ResponseStatus Status
        {
            get { return (ResponseStatus)StatusCode; }
            set { StatusCode = (int)value; }
        }

        public string ErrorMessage { get; set; }
    }
}
