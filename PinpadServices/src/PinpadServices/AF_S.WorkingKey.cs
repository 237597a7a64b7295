/*
 * Injects a working key into the card reader through AF_Manager and turns the result into a string
 * code. It connects first, places the key in one of three key slots chosen by index, sends the
 * update and reads errCode from the JSON reply. Success returns the reply's responseCode, a
 * device-reported failure returns "Error:-100", and a failed connection or any of the three caught
 * exception types returns "Error:-300".
 */
using System;
using System.IO.Ports;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using AF_SDK;
using System.IO;

namespace PinpadServices
{
    partial class AF_S
    {
        /// <summary>
        /// Index "1" sends key as the PIN key and "2" as the DES key; the MAC key is always sent
        /// empty. A non-numeric index makes int.Parse throw a FormatException, which neither catch
        /// group handles.
        /// </summary>
        public string af_working_key_injection(string index, string key)
        {

            try
            {
                Logg.Info("enter into Af60s Woking_key_injection");
                bool connected = AF_Manager.ConnectToReader();
                Logg.Info("enter into Af60s connected true :- " + connected.ToString());
                if (connected)
                {
                    try
                    {
                        string pin_key = "";
                        string mac_key = "";
                        string des_key = "";
                        // For example, index "2" leaves pin_key as "" and puts key in des_key; an
                        // index such as "3" sends all three keys empty.
                        if (index == "1")
                            pin_key = key;
                        if (index == "2")
                            des_key = key;


                        int key_type = 1;
                        int key_indx = int.Parse(index);
                        Logg.Info("enter into Af60s connected key  :- " + key.Length);
                        Logg.Info("enter into Af60s connected ind :- " + key_indx);
                        
                        Logg.Debug("enter into Af60s connected pin key,mac key,des key :- " + pin_key.Length + " " + mac_key.Length + "  " + des_key.Length);

                        // The reply is parsed as a dynamic object, so errCode, responseCode and
                        // errMsg are looked up at run time.
                        dynamic response = JsonConvert.DeserializeObject(AF_Manager.afUpdateWorkingKey(pin_key, mac_key, des_key, key_type, key_indx));
                        Logg.Info("enter into Woking_key_injection:- " + response.errCode);
                        // Only errCode "3030" counts as success.
                        if (response.errCode == "3030")
                        {
                            Logg.Info("responseCode     :  INFO : " + response.responseCode);
                            return response.responseCode;
                        }

                        else
                        {

                            Logg.Info("responseCode     :  INFO : " + response.errMsg);
                            return "Error:-100";
                        }
                    }
                    catch (PinpadNotConnected ex)
                    {

                        Logg.Info("get_info     exc  :  " + ex.Message);
                        return "Error:-300";
                    }
                    catch (System.IO.IOException ex)
                    {
                        Logg.Info("get_info     exc  :  " + ex.Message);
                        return "Error:-300";
                    }
                    catch (InvalidOperationException ex)
                    {
                        Logg.Info("get_info     exc  :  " + ex.Message);
                        return "Error:-300";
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

                // The outer handlers cover failures thrown by ConnectToReader.
                Logg.Info("get_info     exc  :  " + ex.Message);
                return "Error:-300";
            }
            catch (System.IO.IOException ex)
            {
                Logg.Info("get_info     exc  :  " + ex.Message);
                return "Error:-300";
            }
            catch (InvalidOperationException ex)
            {
                Logg.Info("get_info     exc  :  " + ex.Message);
                return "Error:-300";
            }


        }
    }
}
