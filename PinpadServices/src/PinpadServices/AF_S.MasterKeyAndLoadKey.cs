/*
 * Loads keys into a pinpad through AF_Manager and reports the outcome as short status strings.
 * af_master_key_injection connects to the reader, sends the key and a numeric slot to
 * afUpdateMasterKey, and parses the JSON reply. It returns the reply's responseCode when errCode
 * is "3030", "Error:-100" for any other errCode, and "Error:-300" when the reader won't connect or
 * a connection, I/O or invalid-operation exception is caught. af_load_key maps a caller index onto
 * master or working key slots and reduces every result to "1" or "0".
 */
using System;
using System.IO;
using AF_SDK;
using Newtonsoft.Json;
using log4net;

namespace PinpadServices
{
    partial class AF_S
    {
        /// <summary>
        /// The index must be a decimal integer string. Int32.Parse throws on anything else, and no
        /// catch block here handles that exception, so it reaches the caller.
        /// </summary>
        public string af_master_key_injection(string index, string key)
        {
            try
            {
                Logg.Info("enter into Af60s Master_key_injection");
                // A connection is attempted on every call. If it fails, the method returns
                // "Error:-300" and the key is never sent.
                Boolean connected = AF_Manager.ConnectToReader();
                Logg.Debug("enter into Af60s connected true :- " + connected.ToString());
                if (connected)
                {
                    try
                    {
                        // The key type passed to afUpdateMasterKey is always 1 here; only the slot
                        // changes.
                        int keyType = 1;
                        int keyIndex = Int32.Parse(index);
                        // The SDK call returns a JSON string. Deserializing it as dynamic lets
                        // errCode, responseCode and errMsg be read by name without a typed model.
                        dynamic response = JsonConvert.DeserializeObject(AF_Manager.afUpdateMasterKey(key, keyType, keyIndex));
                        Logg.Info("enter into Woking_key_injection:- " + response.errCode);
                        Logg.Debug("enter into Af60s Master_key_injection:- " + response.errCode);
                        // At this level only errCode "3030" counts as success. The responseCode
                        // passed back is the value af_load_key compares with "1000".
                        if ((response.errCode == "3030") == true)
                        {
                            Logg.Info("get response code     :  INFO : " + response.responseCode);
                            return response.responseCode;
                        }
                        else
                        {
                            Logg.Info("get response code     :  INFO : " + response.errMsg);
                            return "Error:-100";
                        }
                    }
                    catch (PinpadNotConnected exc)
                    {
                        Logg.Info("get_info     exc  :  " + exc.Message);
                        return "Error:-300";
                    }
                    catch (IOException exc)
                    {
                        Logg.Info("get_info     exc  :  " + exc.Message);
                        return "Error:-300";
                    }
                    catch (InvalidOperationException exc)
                    {
                        Logg.Info("get_info     exc  :  " + exc.Message);
                        return "Error:-300";
                    }
                }
                else
                {
                    Logg.Info("enter into Af60s not connected");
                    return "Error:-300";
                }
            }
            catch (PinpadNotConnected exc)
            {
                Logg.Info("get_info     exc  :  " + exc.Message);
                return "Error:-300";
            }
            catch (IOException exc)
            {
                Logg.Info("get_info     exc  :  " + exc.Message);
                return "Error:-300";
            }
            catch (InvalidOperationException exc)
            {
                Logg.Info("get_info     exc  :  " + exc.Message);
                return "Error:-300";
            }
        }

        /// <summary>
        /// Maps index "0" to "3" onto one injection call each. It returns "1" only when that call
        /// returns exactly "1000". Error strings such as "Error:-300", any other response code, and
        /// any other index (null included) all give "0".
        /// </summary>
        public string af_load_key(string index, string key)
        {
            Logg.Info("af_load_key   :  INFO : Entered#######");
            try
            {
                // For example, index "0" injects into master slot "1" (logged as PIN) and index
                // "1" into master slot "2" (logged as CARD).
                if (index == "0")
                {
                    if (af_master_key_injection("1", key) == "1000")
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(PIN) Loaded");
                        return "1";
                    }
                    else
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(PIN) failed");
                        return "0";
                    }
                }
                else if (index == "1")
                {
                    if (af_master_key_injection("2", key) == "1000")
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(CARD) Loaded");
                        return "1";
                    }
                    else
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(CARD) failed");
                        return "0";
                    }

                }
                else if (index == "2")
                {
                    // Indexes "2" and "3" go to af_working_key_injection with slots "1" and "2",
                    // logged as PPK and DPK. Success is judged by the same "1000" code.
                    if (af_working_key_injection("1", key) == "1000")
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(PPK) Loaded");
                        return "1";
                    }
                    else
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(PPK) failed");
                        return "0";
                    }
                }
                else if (index == "3")
                {
                    if (af_working_key_injection("2", key) == "1000")
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(DPK) Loaded");
                        return "1";
                    }
                    else
                    {
                        Logg.Info("af_load_key   :  INFO : TMK(DPK) failed");
                        return "0";
                    }
                }
                else
                {
                    Logg.Info("af_load_key   :  INFO : failed due to not getting key index");
                    return "0";
                }
            }
            catch (PinpadNotConnected exc)
            {
                Logg.Info("pax_load_key     : ERR : [" + exc.Message + "]");
                return "0";
            }
            catch (ArgumentException exc)
            {
                Logg.Info("pax_load_key     : ERR : [" + exc.Message + "]");
                return "0";
            }
            catch (IOException exc)
            {
                Logg.Info("pax_load_key     : ERR : [" + exc.Message + "]");
                return "0";
            }
            catch (SystemException exc)
            {
                Logg.Info("pax_load_key     : ERR : [" + exc.Message + "]");
                return "0";
            }
            catch (Exception exc)
            {
                Logg.Info("pax_load_key     : ERR : [" + exc.Message + "]");
                return "0";
            }
        }
    }
}
