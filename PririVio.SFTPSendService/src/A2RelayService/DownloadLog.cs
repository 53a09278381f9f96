using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace PririVio.A2RelayService
{
    /// <summary>
    /// SOAP client for the A2 Relay's download log web service, at the address in the
    /// a2-relay-url appSetting.
    /// </summary>
    [WebServiceBinding(Name = "DownloadLogSoap", Namespace = "http://evmeria-medical.com/services")]
    public class DownloadLog : SoapHttpClientProtocol
    {
        public DownloadLog()
        {
            Url = ConfigurationManager.AppSettings["a2-relay-url"];
        }

        /// <summary>
        /// Records a delivery of fileSize bytes for the practice.
        /// </summary>
        [SoapDocumentMethod("http://evmeria-medical.com/services/LogDownload",
            RequestNamespace = "http://evmeria-medical.com/services", ResponseNamespace = "http://evmeria-medical.com/services",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void LogDownload(string description, long fileSize, string practiceCode)
        {
            Invoke("LogDownload", new object[] { description, fileSize, practiceCode });
        }
    }
}
