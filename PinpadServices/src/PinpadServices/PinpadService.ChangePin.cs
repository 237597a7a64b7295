/*
 * Runs the change-PIN flow on whichever pinpad is attached and returns either a device payload or
 * an "Error:-NNN" string. The method first clears the card fields held on the service instance,
 * then checks the key arguments and looks up the port and device name through readPortName. PAX
 * and AF60S devices are handed to their own helpers. Any other device gets a pipe-separated
 * request built here and sent through form_Req_Msg, and its reply is decoded. Every exception is
 * caught and turned into an error code, so callers always get a string back.
 */
using System;
using System.IO;
using System.ServiceModel;
using log4net;

namespace PinpadServices
{
    public partial class PinpadService : IPinpadService
    {
        #region "Service Methods Implementation"
        public string ChangePin(String hsmMode, String PPK, String DPK, String flag, String amt, String txnType, String eMode)
        {
            // These are instance fields shared by the partial class, so they are reset first. That
            // way track, name or PAN data left over from an earlier call cannot leak into this
            // one.
            track2data = null;
            
            track_data = null;
            
            enctrack2data = null;
            
            name = null;
            expdt = null;
            cardno = null;
            msk_pan = null;
            pan = null;
            dname = null;
            String retstring = null;
            try
            {
                // Convert.ToInt32 turns a null string into 0. A non-numeric or out-of-range value
                // throws a FormatException or OverflowException, which the SystemException handler
                // maps to Error:-304.
                int iHsmMode = Convert.ToInt32(hsmMode);
                int iflag = Convert.ToInt32(flag);
                
                Logg.Info("ChangePin    :  INFO : Entered ##########");
                // "#" means no key was supplied and skips the checks. A real key must match the
                // validate pattern and be exactly 32 characters, or the method returns Error:-110.
                // "#" itself is still copied into the device request unchanged.
                if (PPK != "#")
                {
                    if (!validate.IsMatch(PPK))
                    {
                        retstring = "Error:-110";
                        return retstring;
                    }
                    if (PPK.Length != 32)
                    {
                        retstring = "Error:-110";
                        return retstring;
                    }
                }
                if (DPK != "#")
                {
                    if (!validate.IsMatch(DPK))
                    {
                        retstring = "Error:-110";
                        return retstring;
                    }
                    if (DPK.Length != 32)
                    {
                        retstring = "Error:-110";
                        return retstring;
                    }
                }
                
                Logg.Info("ChangePin    DEBUG   :   BEFORE_READ_PORT");
                // readPortName fills dname through the ref argument, so dname is only meaningful
                // after this call.
                String comport = readPortName(ref dname);
                Logg.Info("ChangePin    DEBUG   :   AFTER_READ_PORT");
                // A null port or device name counts as "not connected". The exception thrown here
                // is caught below and becomes Error:-100, the same code as an empty or "0" port
                // name.
                if (comport == null || dname ==null)
                {

                    throw new PinpadNotConnected();
                }
                if (String.IsNullOrEmpty(comport) ||  comport== "0" )
                {
                    retstring = "Error:-100";
                    return retstring;
                }
                /********* PAX Section **************/
                if (dname == "PAX")
                {
                    // PAX only supports hsmMode below 5 and flag values below 4. Anything outside
                    // that range gives Error:-104 without touching the device.
                    if (iHsmMode < 5)
                    {
                        if (iflag < 4)
                        {
                            retstring = pax_ChangePin(hsmMode, PPK, DPK, flag, amt, txnType, eMode);
                            // An empty reply or "0" from the PAX helper is treated as a device
                            // failure (Error:-104). Any other reply is returned without further
                            // decoding.
                            if (String.IsNullOrEmpty(retstring) || (retstring == "0"))
                            {
                                retstring = "Error:-104";
                                return retstring;
                            }
                            return retstring;
                        }
                        else
                        {
                            retstring = "Error:-104";
                            return retstring;
                        }
                    }
                    else
                    {
                        retstring = "Error:-104";
                        return retstring;
                    }


                }
                /* AF Section */

                if (dname == "AF60S")
                {
                    // Follows the same range checks and empty-or-"0" rule as the PAX branch, but
                    // calls the af_s helper instead.
                    if (iHsmMode < 5)
                    {
                        if (iflag < 4)
                        {
                            retstring = af_s.af_pinchange(hsmMode, PPK, DPK, flag, amt, txnType, eMode);
                            if (String.IsNullOrEmpty(retstring) || (retstring == "0"))
                            {
                                retstring = "Error:-104";
                                return retstring;
                            }
                            return retstring;
                        }
                        else
                        {
                            retstring = "Error:-104";
                            return retstring;
                        }
                    }
                    else
                    {
                        retstring = "Error:-104";
                        return retstring;
                    }


                }

                

                /* ********* ICT-250 PinPad Section ***********/
                if (iHsmMode < 5)
                {
                    // Any device name other than PAX or AF60S reaches this section. Each request
                    // payload is "mode|PPK|DPK|eMode". The flag picks the message type: 0 sends
                    // "2", 2 sends "10" and 3 sends "9".
                    String new_dt;
                    if (iflag == 0)
                    {
                        // For hsmMode 2 the mode field is sent as "0". For example, hsmMode "2"
                        // with eMode "1" gives "0|PPK|DPK|1", while hsmMode "3" gives
                        // "3|PPK|DPK|1".
                        if (iHsmMode == 2)
                        {
                            new_dt = "0" + "|" + PPK + "|" + DPK + "|" + eMode;
                        }
                        else
                        {
                            new_dt = iHsmMode + "|" + PPK + "|" + DPK + "|" + eMode;
                        }
                        retstring = form_Req_Msg("2", new_dt, "");
                        
                    }
                    else
                        if (iflag == 1)
                        {
                            // Flag 1 reads card data instead. Its result is returned as-is and
                            // skips the reply decoding below.
                            retstring = getCardInfo(hsmMode, PPK, DPK, amt, txnType, eMode);

                            return retstring;

                        }
                        else
                            if (iflag == 2)
                            {
                                if (iHsmMode == 2)
                                {
                                    new_dt = "0" + "|" + PPK + "|" + DPK + "|" + eMode;
                                }
                                else
                                {
                                    new_dt = iHsmMode + "|" + PPK + "|" + DPK + "|" + eMode;
                                }

                                retstring = form_Req_Msg("10", new_dt, "");

                                
                            }
                            else
                                if (iflag == 3)
                                {
                                    if (iHsmMode == 2)
                                    {
                                        new_dt = "0" + "|" + PPK + "|" + DPK + "|" + eMode;
                                    }
                                    else
                                    {
                                        new_dt = iHsmMode + "|" + PPK + "|" + DPK + "|" + eMode;
                                    }

                                    retstring = form_Req_Msg("9", new_dt, "");

                                }
                    // For any flag other than 0 to 3, retstring is still null at this point. The
                    // Length check then throws, and the handler returns Error:-304.
                    if (retstring == "0" || retstring.Length < 4)
                    {
                        retstring = "Error:-110";
                        return retstring;
                    }
                    else if (retstring.StartsWith("Error", StringComparison.Ordinal))
                    {
                        return retstring;
                    }
                    //Error Codes for PinPad
                    else if (retstring.Substring( 0, 1) == "0")
                    {
                        // A reply whose first character is "0" carries a device error code in the
                        // next three characters. For example, "0105..." becomes "Error:-105".
                        retstring = "Error:-" + retstring.Substring(1, 3);
                        return retstring;

                    }
                    else if (Convert.ToInt32(retstring.Substring(0, 3)) < 48)
                    {
                        // Otherwise the first three characters must parse as a number of at least
                        // 48, or the reply is rejected as Error:-110. If that prefix is not
                        // numeric, Convert throws and the method returns Error:-304.
                        retstring = "Error:-110";
                        return retstring;
                    }
                    
                    // This drops the three-character status prefix, so only the payload fields
                    // remain.
                    retstring = retstring.Substring(3);
                    
                    if(iHsmMode == 2) 
                    {
                         // For hsmMode 2, the reply is rebuilt field by field. Every field gets a
                         // trailing "|", including the last one.
                         string[] param = retstring.Split('|');
                        string val = null;
                        string strTrack2 = null;
                        string base64str = null;
                        int iTrack = 0;
                        iTrack = 0;
                        string myString = "";
            		    foreach (string s in param)
                        {
                            val = s;
                            iTrack++;
                            // Only the fifth field is Base64-encoded from its UTF-8 bytes. For
                            // example, "a|b|c|d|T" becomes "a|b|c|d|<Base64 of T>|".
                            if (iTrack == 5)        // TRACK DATA CASE
                            {                                
                                strTrack2 = val;
                                base64str = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(strTrack2));
                                myString = myString + base64str + "|";
                            }
                            else
                            {
                                 myString = myString + val + "|";
                            }
                            
                        }
                        retstring = myString;
                    }
                    
                        return retstring;

                    
                }
                else
                {
                    // An hsmMode of 5 or above on this device path gives Error:-118. Here that
                    // value falls through to the final return, whereas the PAX and AF60S branches
                    // return Error:-104 for the same case.
                    retstring = "Error:-118";
                }
            }
            catch (PinpadNotConnected gefpd)
            {
                Logg.Info("Method_ChangePIN  (Excception thrown) :    " + gefpd.Message);
                retstring = "Error:-100";
            }
            catch (ArgumentException e)
            {
                Logg.Info("Method_ChangePIN  (Excception thrown) :    " + e.Message);
                // ArgumentException and IOException both derive from SystemException, so they have
                // to be caught before it. Every handler except the not-connected one logs the
                // message and maps it to Error:-304.
                retstring = "Error:-304";
            }
            catch (System.IO.IOException e)
            {
                Logg.Info("Method_ChangePIN  (Excception thrown) :    " + e.Message);
                retstring = "Error:-304";
            }
            catch (SystemException e)
            {
                Logg.Info("Method_ChangePIN  (Excception thrown) :    " + e.Message);
                retstring = "Error:-304";
            }
            catch (Exception e)
            {
                Logg.Info("Method_ChangePIN  (Excception thrown) :    " + e.Message);
                retstring = "Error:-304";
            }
            // This line is reached only after a caught exception or the hsmMode-too-high case.
            // Every successful path returns earlier.
            return retstring;

        }
         
        #endregion
    }

}
