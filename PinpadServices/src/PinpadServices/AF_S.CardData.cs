/*
 * Reads card data for a payment by connecting to the reader through AF_Manager, turning the
 * transaction code into a numeric type and calling afTransPay with fixed settings. On success it
 * returns track 2 and the JSON message joined by a pipe. Every failure comes back as a string
 * starting with "Error:-" rather than as an exception.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Management;
using System.Runtime.Serialization.Json;
using log4net;
using log4net.Config;
using Newtonsoft.Json.Converters;
using System.Security.Permissions;
using AF_SDK;

namespace PinpadServices
{
    partial class AF_S
    {

         /// <summary>
         /// Callers must check the result for the "Error:-" prefix: -300 means no reader
         /// connection, -104 means both outputs were empty, and -106 means a timeout or any caught
         /// exception.
         /// </summary>
         public string card_data(string amount,string tnxtype)
         {
             Logg.Info("af_card_data:  INFO : Entered");
             string track2, Stand_arm;
             int TransType = 0;
             bool connected;


             try
             {
                 connected = AF_Manager.ConnectToReader();

                 Logg.Info("af_card_data:  INFO : devconnect " + connected);

                 if (connected == true)
                 {
                     // Only "01" (type 2) and "31" (type 4) are mapped; any other code leaves
                     // TransType at 0, which is still passed to afTransPay.
                     if (tnxtype == "01")
                     {
                         TransType = 2;
                         Logg.Info("af_card_data:  INFO transtype:" + TransType);
                     }
                     if (tnxtype == "31")
                     {
                         TransType = 4;
                         Logg.Info("af_card_data:  INFO transtype:" + TransType);
                     }


                     string timeoutinsec = "00000000";
                     string StandardArm = "41";
                     int dkids = 1;
                     int[] kids = { 1, 4, 5, 6 };
                     string transUIData = "9F090200649F3901059B0268009F3501119F1A0203565F2A0203565F3601029F33036040009F40057000F0A001DF1205DC4000A800DF1105DC4004F800DF13050010000000DF1906000000500000DF2006999999999999";
                     string jsonMsg;
                     // The last two characters of amount are dropped before sending, so "150000"
                     // goes out as "1500"; an amount shorter than two characters throws here and
                     // ends in the catch.
                     Logg.Debug("Amount " + amount.Substring(0, (amount.Length) - 2));

                     var retVal = AF_Manager.afTransPay(TransType, amount.Substring(0, (amount.Length) - 2), "1", 30, "3", 1, kids, transUIData, dkids, timeoutinsec, StandardArm, out track2, out jsonMsg);
                     // Success is judged only from track2 being non-blank.
                     if (track2 != null && track2.Trim() != "")
                     {
                         Logg.Info("af_card_data:  INFO : [track2 lenth=" + track2.Length + ", jsonMsg len="+jsonMsg.Length+"]");
                         return (track2 + "|" + jsonMsg);
                     }
                     else if (track2 == "" && jsonMsg == "")
                     {
                         Logg.Info("Af_card_data:  ERR  : [not able to read card data]");
                         return "Error:-104";
                     }
                     else
                     {
                         // Only errCode 1012 with exactly this message maps to -106; a failure to
                         // parse or read these members lands in the catch.
                         dynamic responsedata = JsonConvert.DeserializeObject(jsonMsg);
                         if (responsedata.errCode == "1012" && responsedata.errMsg == "Operation timeout")
                         {
                             Logg.Info("Af_card_data:  ERR  : [TIME OUT ERROR PIN GENERATION]");
                             return "Error:-106";//Time out error.
                         }
                         else
                         {
                             return "Error:-";
                         }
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
                 Logg.Info("Af_card_data:  ERR  : [" + ex.Message + "]");
                 // The reader is disconnected only on this exception path.
                 AF_Manager.DisconnectFromReader();
                 return "Error:-106";
             }

         }
   }
}
