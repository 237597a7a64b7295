/*
 * Reads the serial number of the attached pinpad reader by connecting through AF_Manager, parsing
 * the device-info JSON it returns and handing back the sn field. Failures come back as coded
 * strings rather than exceptions: "Error:-100" when errCode is not "3030", and "Error:-300" when
 * the reader is not connected or one of three handled exception types is thrown.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using log4net;
using log4net.Config;
using System.IO.Ports;
using System.Management;
using System.Dynamic;
using Org.BouncyCastle.Pkix;
using AF_SDK;

namespace PinpadServices
{
    internal partial class AF_S
    {
        private string name = null;
        private String expdt = null;
        private string cardno = null;
        private string track2data = null;
        private string msk_pan = null;
        private bool expiredCard = false;


        public string Getafserialno()
        {
            try
            {

                Logg.Debug("enter into Af60s serial no");
                // The device-info query below runs only when this returns true; an exception
                // thrown here is handled by the outer catch blocks.
                bool isconnected = AF_Manager.ConnectToReader();
                Logg.Debug("enter into Af60s connected true :- " + isconnected + "");

                if (isconnected==true)
                {


                    try
                    {
                        // Parsing into a dynamic object means errCode, firmwareVersion and sn are
                        // looked up at run time, so a missing or renamed field is not caught at
                        // compile time.
                        dynamic d5 = JsonConvert.DeserializeObject(AF_Manager.afGetDevicesInfo());
                        Logg.Debug("enter into Af60s serial no:- " + d5.errCode);
                        if ((d5.errCode) == ("3030"))
                        {
                            Logg.Debug("getVersion     :  INFO : Version No " + d5.firmwareVersion);
                            Logg.Debug("getVersion     :  INFO : So No " + d5.sn);
                            return d5.sn;
                        }
                        else
                        {
                            // Any errCode other than "3030" gives -100, distinct from the -300
                            // used for connection and I/O failures.
                            return "Error:-100";

                        }
                    }
                    catch (PinpadNotConnected err)
                    {
                        Logg.Info("get_info     exc  :  " + err.Message);
                        
                        return "Error:-300";
                    }
                    catch (IOException err)
                    {
                        Logg.Info("get_info     exc  :  " + err.Message);
                       
                        return "Error:-300";
                    }
                    catch (InvalidOperationException err)
                    {
                        Logg.Info("get_info     exc  :  " + err.Message);
                        
                        return "Error:-300";
                    }

                }
                else
                {

                    Logg.Info("enter into Af60s not connected");
                    return "Error:-300";
                }
            }
             catch (PinpadNotConnected err)
            {
                Logg.Info("get_info     exc  :  " + err.Message);
                
                return "Error:-300";
            }
            catch (IOException err)
            {
                Logg.Info("get_info     exc  :  " + err.Message);
                
                return "Error:-300";
            }
            catch (InvalidOperationException err)
            {
                Logg.Info("get_info     exc  :  " + err.Message);
                
                return "Error:-300";
            }
        }
    }
}
