/*
 * Builds EMV issuer-response data from a pipe-separated input of tag data and a response code,
 * sends it to the card reader through AF_Manager, and turns the reader's JSON reply into a status
 * string. The input is parsed into tag 91 and tag 8A TLVs before ConnectToReader and
 * afSendOnlineTransResult are called. The reply's errCode and errMsg choose among "SUCCESS",
 * "TXN_DECLINED", a "TXN_REVERSAL|" string carrying card TLV data, or an "Error:-" code.
 */
using System;
using System.Management;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Configuration;
using log4net;
using Newtonsoft.Json;
using AF_SDK;

namespace PinpadServices
{
    partial class AF_S
    {
        public string arpc_validation(string tagvalues)
        {
            
            string arpc = tagvalues;
            string de39 = string.Empty; 
            string emvtags = string.Empty;
            string tagvalue = string.Empty;
            string tlv_91 = null;
            string tlv_8A = null;
            string Tag_Values_91_8A = null;
            string hex_de39 = null;
            string tag_91_value;
            if (arpc == null || arpc.Trim().Length == 0 || arpc.Equals("000"))
            {
                Logg.Info("get_status_emvtxn : INFO : ARPC is null");
                tag_91_value = "";
                tagvalue = "00000000000000000000";
            }
            // The first field is the tag data and the second is the response code, e.g.
            // "9108...|00" gives tagvalue "9108..." and de39 "00".
            string[] values = arpc.Split(new char[] { '|' });
            tagvalue = values[0];
            de39 = values[1];
            // Takes the ASCII bytes of the response code, e.g. "00" gives bytes 0x30 0x30, and
            // renders them as hex.
            hex_de39  = USBSendDataUtil.ByteArrayToHexString(Encoding.ASCII.GetBytes(de39));
            Logg.Debug("DE39 Value: " + de39.Length);
            Logg.Debug("hex_8a: " + hex_de39.Length);
            if (de39 == null)
            {
                throw new ArgumentNullException();
            }
            else
            {
                if(tagvalue.StartsWith("91")){
                    Logg.Info("get_status_emvtxn : INFO : Response with proper Issuer authentication data ");

                    // Characters 2-3 of tagvalue are the tag 91 length byte. The value length is
                    // read from arpc as hex and doubled for hex digits, so "08" selects 16
                    // characters after the first four.
                    tlv_91 = "91" + tagvalue.Substring(2, 2);
                    string value = arpc.Substring(4);
                    int length = Convert.ToInt32(arpc.Substring(2, 2), 16);
                    tag_91_value = value.Substring(0, length * 2);
                    tlv_91 += tag_91_value;
                    Logg.Info("get_status_emvtxn : INFO : tlv_91 :" + tlv_91.Length);
                    tagvalue.Replace(tlv_91, "");
                }
               string tag_8A = "8A";
               int len = hex_de39.Length / 2;
               // The TLV is the tag, a two-digit hex byte count, then the value; hex "3030" has
               // length 2 and yields "8A023030".
               tlv_8A = tag_8A + len.ToString("X2") + hex_de39;
                Logg.Info("Tag_8A value: " + tlv_8A.Length);
            }
            // When the tag data does not start with "91", tlv_91 stays null and only the tag 8A
            // TLV is sent.
            Tag_Values_91_8A = tlv_91 + tlv_8A;

            try
            {
                if (AF_Manager.ConnectToReader())
                {
                    Logg.Info("Tag_Values_91_8A " + Tag_Values_91_8A.Length);
                    dynamic Arpc_Response = JsonConvert.DeserializeObject(AF_Manager.afSendOnlineTransResult(0, Tag_Values_91_8A));
                    Logg.Info("enter into Arpc_Response.errCod:- " + Arpc_Response.errCode);
                    // errCode is compared as a string; any other value returns "Error:-100".
                    if (Arpc_Response.errCode == "3030")
                    {
                        Logg.Info("getVersion     :  INFO : " + Arpc_Response.errMsg);
                         if (Arpc_Response.errMsg  == "Allow transaction")
                            {
                                return "SUCCESS";
                            }
                        // The reversal path is taken only when the card rejects a transaction
                        // whose response code was "00".
                        if ((Arpc_Response.errMsg == "Rejection of the transaction") && (de39.Equals("00")))
                        {
                            string tag_9F1E = GetEMVTlvData("9F1E");
                            // A 9F1E TLV longer than 22 characters is cut to its last 16 hex
                            // characters (8 bytes) and rebuilt with tag 9F1E and length 08.
                            if (tag_9F1E.Length > 22)
                            {
                                tag_9F1E = tag_9F1E.Substring(tag_9F1E.Length - 16);
                                tag_9F1E = "9F1E08" + tag_9F1E;
                                Logg.Debug("af_getcardinfo:  INFO  : Setting 9F1E " + tag_9F1E.Length);
                            }
                            // The reversal data is the TLV data for alltags1, then the adjusted
                            // 9F1E, then the TLV data for alltags2.
                            return "TXN_REVERSAL|" + GetEMVTlvData(alltags1) + tag_9F1E + GetEMVTlvData(alltags2);        
                        }
                        else
                        {
                           return "TXN_DECLINED";     
                        }
                    }
                    else
                    {
                        Logg.Info("getVersion     :  INFO : Version No " + Arpc_Response.errMsg);
                        return "Error:-100";
                    }
                }
                else
                {
                    Logg.Info("enter into Af60s not connected");
                  return "Error:-300";
                }
            }
            catch (Exception ex)
            {
                Logg.Info("Af_getcardinfo:  ERR  : [" + ex.Message + "]");
                // Any exception during the exchange disconnects the reader before "Error:-106" is
                // returned.
                AF_Manager.DisconnectFromReader();
                return "Error:-106";
 
            }

        }
    }
}
