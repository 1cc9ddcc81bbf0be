using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Zalrivex.Skyline.Converter.NodeService.WebService
{
    /// <summary>
    /// Proxy to the Skyline web site's External.asmx web service; the caller sets Url.
    /// </summary>
    [WebServiceBinding(Name = "ExternalSoap", Namespace = "http://tempuri.org/")]
    [DesignerCategory("code")]
    public class External : SoapHttpClientProtocol
    {
        /// <summary>Tells the site how far the conversion of a document has got.</summary>
        [SoapDocumentMethod("http://tempuri.org/DocumentStatusChange", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DocumentStatusChange(Guid documentId, int fileSize, int pageCount, string fileExtn, string status)
        {
            Invoke("DocumentStatusChange", new object[] { documentId, fileSize, pageCount, fileExtn, status });
        }
    }
}
