/*
 * Fetches EMV TLV data for one tag from the pinpad through AF_Manager and reports every outcome as
 * a string: the data minus its first four characters on success, otherwise "Error:-" plus a code.
 */
using AF_SDK;
using Newtonsoft.Json;

using System.Runtime.Serialization.Json;
using PinpadServices;
using log4net;
using log4net.Config;
using System.ServiceModel;


namespace PinpadServices
{
    partial class AF_S
    {


        public string GetEMVTlvData(string Emvtag)
        {
            try
            {
                if (AF_Manager.ConnectToReader())
                {
                    dynamic d = JsonConvert.DeserializeObject(AF_Manager.afGetEMVTlvDataList(Emvtag));
                    // Only errCode 3030 is treated as success; any other code is passed back
                    // inside the error string instead of being thrown.
                    if (d.errCode == "3030")
                    {
                        string str = d.data;
                        Logg.Info(str.Length);
                        str = str.Substring(4);
                        return str;
                    }

                    else
                    {
                        Logg.Info("Af_getcardinfo:  ERR  : [" + d.errCode + "]");
                        return "Error:-" + d.errCode;
                    }
                   
                }
                else
                {
                    Logg.Info("enter into Af60s not connected");
                    return "Error:-300";
                }
               

            }
            catch (PinpadNotConnected ex)
            {

                Logg.Info("get_info     exc  :  " + ex.Message);
                // A PinpadNotConnected exception yields the same -300 code as a failed connect.
                return "Error:-300";

            }
           

        }
    }
}
