/*
 * Reads the firmware version from a pinpad reader and runs a PIN change, reporting every outcome
 * as a string instead of throwing. Getafversion connects through AF_Manager, parses the JSON
 * device info and returns firmwareVersion when errCode is "3030". It returns "Error:-100" for any
 * other code. It returns "Error:-300" when the reader is not connected or a PinpadNotConnected,
 * IOException or InvalidOperationException is caught. af_pinchange runs only when Pin_flag is "1"
 * and passes its arguments to af_readcard, mapping a null, empty or "0" result to "Error:-104".
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using log4net;
using log4net.Appender;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Convert = System.Convert;
using Exception = System.Exception;
using String = System.String;


using AF_Sdk = AF_SDK;

namespace PinpadServices
{
    partial class AF_S
    {
        public string Getafversion()

        {
            try
            {
                Logg.Debug("enter into Af60s version"); 

                bool flag = AF_Manager.ConnectToReader();
                Logg.Debug("enter into Af60s connected true :- " + flag.ToString());
                if (flag)
                {
                    try
                    {
                        // The JSON is parsed into a dynamic object, so errCode and firmwareVersion
                        // are bound by name at run time.
                        dynamic gd = JsonConvert.DeserializeObject(AF_Manager.afGetDevicesInfo());

                        Logg.Info("enter into Af60s serial no:- " + gd.errCode);

                        // Only errCode "3030" counts as success; any other code, such as "3031",
                        // yields "Error:-100".
                        if (gd.errCode == "3030")
                        {

                            Logg.Debug("getVersion     :  INFO : Version No " + gd.firmwareVersion);
                            return (gd.firmwareVersion);
                        }
                        else
                        {
                            return ("Error:-100");
                        }


                    }
                    catch (PinpadNotConnected exc)
                    {
                        // These inner handlers cover failures while reading and parsing device
                        // info, giving the same "Error:-300" as a missing connection.
                        Logg.Info("get_info     exc  :  " + exc.Message);
                        return ("Error:-300");
                    }
                    catch (IOException e)
                    {

                        Logg.Info("get_info     exc  :  " + e.Message);
                        return ("Error:-300");
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logg.Info("get_info     exc  :  " + ex.Message);
                        return ("Error:-300");
                    }

                }
                else
                {
                    Logg.Info("enter into Af60s not connected");
                    return ("Error:-300");
                }



            }
            catch (PinpadNotConnected exc)
            {
                // The outer handlers catch these exception types from ConnectToReader; other
                // exception types propagate to the caller.
                Logg.Info("get_info     exc  :  " + exc.Message);
                return ("Error:-300");
            }
            catch (IOException e)
            {

                Logg.Info("get_info     exc  :  " + e.Message);
                return ("Error:-300");
            }
            catch (InvalidOperationException ex)
            {
                Logg.Info("get_info     exc  :  " + ex.Message);
                return ("Error:-300");
            }
        }

        public string af_pinchange(string hsmmode, string PPK, string DPK, string Pin_flag,
            string amnt, string txntype, string emode)
        {
            Logg.Info("Af_ChangePin:  INFO : Entered");

            string pinblock;
            string amt_cpin = amnt;

            // Any flag other than "1", null included, returns an empty string without touching the
            // reader.
            if (Pin_flag != "1")
            {
                // Not in Our Scope 
                return "";


            }

            pinblock = af_readcard(hsmmode, PPK, DPK, amt_cpin, txntype, emode);

            // A null, empty or "0" result from the card read is treated as a failed PIN entry.
            if (String.IsNullOrEmpty(pinblock) || (pinblock == "0"))
            {
                return "Error:-104";

            }

            // Any other value, including other error strings such as "Error:-300", is returned
            // unchanged.
            if (pinblock != "Error:-104")
                return pinblock;

            else
                return "Error:-104";


        }
    }
}
