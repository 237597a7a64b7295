/*
 * Sends EMV tag data to a USB-connected reader and turns its JSON reply into a string: the payload
 * on success, or "Error:-" plus a code. A failed connection and a PinpadNotConnected exception
 * both give "Error:-300"; other exceptions reach the caller.
 */
using AF_SDK;
using log4net;
using Newtonsoft.Json;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PinpadServices
{
    internal partial class AF_S
    {
        /// <summary>
        /// Pipe-separated entries, each an AID and a name joined by a tilde.
        /// </summary>
        public static string mCardsList = "A0000005241010~rupay|A0000000031010~visa|A0000000041010~master|A0000000049999~mastercard|A0000001523010~diners|A0000000043060~maestro";
        /// <summary>
        /// Same AID~value layout; one AID can repeat with different versions, as A0000000031010
        /// does.
        /// </summary>
        public static string mAIDVersion = "A0000005241010~0064|A0000001523010~0001|A0000000031010~008C|A0000000031010~008D|A0000000031010~0096|A0000000041010~0002|A0000000043060~0002"; 

        public static ILog Logg = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Equals alltags1, then 9F1E, then alltags2.
        /// </summary>
        private string alltags = "9F029F039F269F06829F369F079F279F34849F1E9F109F099F339F1A9F35955F2A9A9F419C9F374F" ;
        private string alltags1 = "9F029F039F269F06829F369F079F279F3484";
        private string alltags2 = "9F109F099F339F1A9F35955F2A9A9F419C9F374F";
        private USBSendDataUtil AF_Manager = new USBSendDataUtil();

        public string SetEMVTlvData(string Emvtag)
        {
            try
            {
                if (AF_Manager.ConnectToReader())
                {
                    dynamic response = JsonConvert.DeserializeObject(AF_Manager.afSetEMVTlvData(Emvtag));
                    // Only "3030" counts as success; any other code is returned after the
                    // "Error:-" prefix.
                    if (response.errCode == "3030")
                    {
                        string data = (string)response.data;
                        Logg.Info("SetEMVTlv_response data value " + data.Length);
                        // Drops the first four payload characters, so "ABCD1234" returns "1234".
                        return data.Substring(4);
                    }
                    Logg.Info("Af_getcardinfo:  ERR  : [" + response.errCode + "]");
                    return "Error:-" + response.errCode;
                }
                Logg.Info("enter into Af60s not connected");
                AF_Manager.DisconnectFromReader();
                return "Error:-300";
            }
            catch (PinpadNotConnected exception)
            {
                Logg.Info("get_info     exc  :  " + exception.Message);
                return "Error:-300";
            }
        }
    }

}
