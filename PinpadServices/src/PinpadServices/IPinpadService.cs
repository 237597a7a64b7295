/*
 * Declares the HTTP interface of a WCF web service: twelve operations, each bound to its own POST
 * route by a UriTemplate. Every operation takes the request body as a raw Stream and returns a
 * string, so the implementing class must read and interpret each body itself.
 */
using System;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Timers;
using System.IO;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;

using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;


namespace PinpadServices
{
    /// <summary>
    /// Only members marked OperationContract are exposed by WCF, so a new method added here needs
    /// that attribute to be reachable.
    /// </summary>
    [ServiceContract]
    public interface IPinpadService
    {
        /// <summary>
        /// Because the sole parameter is a Stream, WCF passes the request body through unparsed.
        /// The UriTemplate path is matched relative to the service's base address, so changing it
        /// changes the URL that callers must use.
        /// </summary>
        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/get_info")]
        string get_info(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/load_device_key")]
        string load_device_key(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/read_card_info")]
        string read_card_info(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/print_txn_receipt")]
        string print_txn_receipt(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/update_peri_app")]
        string update_peri_app(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/get_status_emvtxn")]
        string get_status_emvtxn(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/get_logs")]
        string get_logs(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/get_status")]
        string get_status(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/capture")]
        string capture(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/render")]
        string render(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/control")]
        string control(Stream parameters);

        [OperationContract, WebInvoke(Method = "POST", UriTemplate = "/del_GUID")]
        string del_GUID(Stream parameters);
    }
}
