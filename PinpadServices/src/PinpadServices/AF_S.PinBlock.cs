/*
 * Requests a PIN block from the card reader through AF_Manager and returns either the block or an
 * "Error:-" string with a code, disconnecting the reader only when an exception is thrown.
 */
using AF_SDK;
using log4net;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace PinpadServices
{
    partial class AF_S
    {
        public string GetPinBlock()
        {
            try
            {
                if (AF_Manager.ConnectToReader())
                {
                    string terminalRandomNumber = "00000000";
                    string ksn = "41";
                    int mode = 1;
                    string errCode;

                    var result1 = AF_Manager.afGetPinBlock(30, new int[] { 0x01, 0x04, 0x05, 0x06 }, true, mode, terminalRandomNumber, ksn, out errCode);
                    // The status is taken from the errCode field of the returned JSON, not from
                    // the out parameter.
                    dynamic result = JsonConvert.DeserializeObject(result1);

                    // Only "3030" counts as success; any other code comes back as "Error:-"
                    // followed by that code.
                    if (result.errCode == "3030")
                    {
                        // Only the block's length is logged, not its contents.
                        Logg.Debug("Af_getcardinfo:  ERR  : [" + result.pinBlock.Length + "]");
                        return result.pinBlock;
                    }
                    else
                    {
                        Logg.Debug("Af_getcardinfo:  ERR  : [" + result.errCode + "]");
                        return "Error:-" + result.errCode;
                    }

                }
                else
                {

                    Logg.Debug("enter into Af60s not connected");
                    // No SDK call is made when the connection fails.
                    return "Error:-300";
                }
            }
            catch (Exception ex)
            {
                Logg.Info("Af_getcardinfo:  ERR  : [" + ex.Message + "]");
                // The successful and error-code paths leave the reader connected.
                AF_Manager.DisconnectFromReader();
            }

            // Reached only after an exception, because every path in the try block returns.
            return "Error:-106";
        }

    }
}
