// Web 服务 ImportAlvorio 的客户端代理（Web 引用 ImportAlvorio）

using System.ComponentModel;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace ImportAlvorio.ImportAlvorio
{
    /// <summary>
    /// 矿权型检测 WebService（SOAP 1.1）
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ImportAlvorioSoap", Namespace = "http://tempuri.org/")]
    public class ImportAlvorio : SoapHttpClientProtocol
    {
        /// <summary>
        /// 服务地址取自配置文件
        /// </summary>
        public ImportAlvorio()
        {
            // Each instance reads its endpoint from the appSettings key
            // "ImportAlvorio.ImportAlvorio" when it is constructed, so the address is whatever the
            // config file holds at that moment.
            Url = ConfigurationManager.AppSettings["ImportAlvorio.ImportAlvorio"];
        }

        /// <summary>
        /// 获取矿权型检测文件列表
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetGcList", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetGcList(string suoHao)
        {
            // Invoke sends a document/literal, wrapped SOAP request with the action named in the
            // attribute; the single return value is the first element of the result array, cast to
            // string.
            return (string)Invoke("GetGcList", new object[] { suoHao })[0];
        }

        /// <summary>
        /// 检查并登记要上传的矿权型检测文件
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/CheckGc_Data", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CheckGc_Data(string guid, string fileName, string suoHao, string md5)
        {
            // The object array is matched to the method's parameters by position, so its order
            // must stay guid, fileName, suoHao, md5.
            return (string)Invoke("CheckGc_Data", new object[] { guid, fileName, suoHao, md5 })[0];
        }

        /// <summary>
        /// 通知服务器文件已上传到FTP
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/UploadGCXX", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string UploadGCXX(string guid, string fileName, string date, string suoHao, string md5)
        {
            // date travels as a plain string, so its format is whatever the caller builds; the
            // reply is a string like the other calls.
            return (string)Invoke("UploadGCXX", new object[] { guid, fileName, date, suoHao, md5 })[0];
        }

        /// <summary>
        /// 下载核查结果文件
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/DownLoadGc_Data", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public byte[] DownLoadGc_Data(string id)
        {
            // The reply is cast straight to byte[]; the SOAP serializer carries such arrays as
            // base64 on the wire.
            return (byte[])Invoke("DownLoadGc_Data", new object[] { id })[0];
        }
    }
}
