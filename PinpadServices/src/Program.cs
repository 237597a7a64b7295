using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using log4net.Config;

namespace PinpadServices
{
    /// <summary>
    /// Hosts PinpadService as IIS hosted PinpadService.svc: at the URL in App.config, every request
    /// body handed over raw to the Stream operations.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            XmlConfigurator.Configure();
            Uri address = new Uri(ConfigurationManager.AppSettings["ServiceUrl"]);
            using (WebServiceHost host = new WebServiceHost(typeof(PinpadService), address))
            {
                WebHttpBinding binding = new WebHttpBinding { ContentTypeMapper = new RawContentTypeMapper(), MaxReceivedMessageSize = 4194304 };
                host.AddServiceEndpoint(typeof(IPinpadService), binding, "");
                // As under IIS, where a binding without sessions gives each call its own instance.
                host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
                host.Open();
                PinpadService.Logg.Info("PinpadService :  INFO : listening on " + address);
                Console.WriteLine("PinpadService listening on " + address);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        class RawContentTypeMapper : WebContentTypeMapper
        {
            public override WebContentFormat GetMessageFormatForContentType(string contentType)
            {
                return WebContentFormat.Raw;
            }
        }
    }
}
