// Stand-in for Microsoft WSE 3.0's WebServicesClientProtocol, which is not served.
// It sends plain SOAP through SoapHttpClientProtocol; MTOM packaging is not rebuilt,
// so RequireMtom is only kept.
namespace Microsoft.Web.Services3
{
    public class WebServicesClientProtocol : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public bool RequireMtom { get; set; }
    }
}
