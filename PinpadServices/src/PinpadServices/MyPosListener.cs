/*
 * Handles the callbacks the QPOS card reader SDK raises during a transaction, answers the device
 * through q_pos and keeps what it reports in static fields. A sale begins when the device asks for
 * the amount, which is built from txnType and PinpadService.amnt. A chip card then goes through
 * EMV start, selection of the first application, an automatic final confirm and
 * onRequestOnlineProcess, while swipes, taps and PIN results are unpacked by
 * PacketTradeResultData. Card data lands in maskedPAN, track2data and pinblk, after which
 * async_call is raised; the final outcome goes to arpc_transactionresult and raises arpc_wait.
 * txnType and PinpadService.amnt must be set before the amount request arrives.
 */
using log4net;
using SDK_LIB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PinpadServices
{
    /// <summary>
    /// Each instance answers one QPOSService passed to the constructor, but nearly all results and
    /// flags are static, so values written through one instance are seen through every other.
    /// </summary>
    public class MyPosListener : QPOSService.QPOSServiceListener
    {
        public MyPosListener listener;
        /// <summary>
        /// The PinpadService values this class reads and writes (amnt, qpos_9F27tag, qpos_tag72,
        /// qpos_df31) are reached through the type name, so they are static and shared; this
        /// instance is not used for them.
        /// </summary>
        private PinpadService ps = new PinpadService();
        /// <summary>
        /// Device handle that every answer goes through (setAmount, doEmvApp, selectEmvApp,
        /// finalConfirm, sendTime and others); it is public, so it can be replaced after
        /// construction.
        /// </summary>
        public QPOSService q_pos;

        /// <summary>
        /// Logger named after this class, found by reflection on the running method so the name
        /// follows the declaring type; Info lines mostly log lengths of card values, while a few
        /// Debug lines log full values.
        /// </summary>
        public static log4net.ILog Logg = log4net.LogManager.GetLogger
(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 1 once the device has been heard from, 0 after onRequestQposDisconnected; most callbacks
        /// set it to 1 on entry, so any device message counts as a sign of connection.
        /// </summary>
        public static int isConnected;
        public static string qpos_waitresponse = null;

        /// <summary>
        /// Set true by onRequestFinalConfirm; nothing in this class sets it back to false.
        /// </summary>
        public static bool isFinalConfirm = false;

        /// <summary>
        /// Raised once card data has been captured, by PacketTradeResultData,
        /// onRequestOnlineProcess or onRequestBatchData; this class never lowers it, so it stays
        /// true until other code resets it.
        /// </summary>
        public static bool async_call = false;
        /// <summary>
        /// Raised only by onRequestTransactionResult, after the final outcome has been stored in
        /// arpc_transactionresult; this class never lowers it.
        /// </summary>
        public static bool arpc_wait = false;

        /// <summary>
        /// The amount strings belong to each instance, unlike the card data;
        /// onRequestTransactionResult clears both after each transaction.
        /// </summary>
        public string amount = "";
        public string cashbackAmount = "";
        /// <summary>
        /// Its meaning depends on which callback set it last: onError and onRequestDisplay set it
        /// false for the states they list and true for any other, and onRequestTransactionResult
        /// sets it true for seven end states and leaves it untouched for the rest, APPROVED
        /// included.
        /// </summary>
        public static bool resultFlag = false;
        /// <summary>
        /// Set true when onDoTradeResult sees a chip card; not cleared anywhere in this class.
        /// </summary>
        public static bool unknownAID_flag = false;
        /// <summary>
        /// Holds the first entry of the last key check value list received in onGetKeyCheckValue.
        /// </summary>
        public static string dummykcv_old = string.Empty;

        /// <summary>
        /// Firmware version taken from the last onQposInfoResult.
        /// </summary>
        public static string posInfo;
        /// <summary>
        /// Filled by onQposIdResult, where a null value in the device result becomes an empty
        /// string.
        /// </summary>
        public static string posId;
        public static string tmk1_kcv;
        public static string tmk2_kcv;
        public static string ppk_kcv;
        public static string dpk_kcv = string.Empty;
        /// <summary>
        /// Card fields filled by the swipe, tap, PIN and online callbacks; each keeps its last
        /// value until a later callback overwrites it, so a transaction that stops before the copy
        /// leaves the previous card's values in place.
        /// </summary>
        public static string maskedPAN;
        public static string expirydate;
        public static string Cardholder;
        public static string servicecode;
        public static string track2data;
        public static string pinblk;
        public static string iccdata;
        public static string trackksn;
        public static string pinksn;
        /// <summary>
        /// Success flag from the last set-master-key result.
        /// </summary>
        public static bool masterkeyRes = false;
        public static bool updateWorkkeyRes = false;

        /// <summary>
        /// Holds DEVICE_ERROR until a real result is stored by onRequestTransactionResult or
        /// TransactionResultReturn.
        /// </summary>
        public static QPOSService.TransactionResult arpc_transactionresult = QPOSService.TransactionResult.DEVICE_ERROR;

        /// <summary>
        /// Last display request and last error from the device; both keep these initial values
        /// until the first onRequestDisplay or onError arrives.
        /// </summary>
        public static QPOSService.Display display_msg = QPOSService.Display.INPUT_PIN_ING;
        public static QPOSService.Error errormsg = QPOSService.Error.CMD_TIMEOUT;
        public static string tlv_data = null;
        /// <summary>
        /// Transaction code that onRequestSetAmount branches on: "01", "31" or "94", and any other
        /// code sends no amount. It must be set before that callback runs, because a null value
        /// throws there.
        /// </summary>
        public static string txnType = null;
        private static string[] TradeResultKey = new string[]
            {
                "formatID",
                "maskedPAN",
                "expiryDate",
                "cardholderName",
                "ksn",
                "serviceCode",
                "track1Length",
                "track2Length",
                "track3Length",
                "encTracks",
                "encTrack1",
                "encTrack2",
                "encTrack3",
                "partialTrack",
                "pinKsn",
                "trackksn",
                "pinBlock",
                "trackblock",
                "psamId",
                "posId",
                "macblock",
                "activateCode",
                "type",
                "NFCBatchData",
                "isSupportedTrack1",
                "isSupportedTrack2",
                "isSupportedTrack3",
                "bootloaderVersion",
                "firmwareVersion",
                "isUsbConnected",
                "isCharging",
                "batteryLevel",
                "hardwareVersion",
                "updateWorkKeyFlag",
                "pinTryLimit",
                "RandomData",
                "AESKey",
                "PAN",
                "isOnlinePin",
                "ResetTimes",
                "compileTime",
                "Manufacturere",
                "ModelInfor",
                "Voltage",
                "isKeyboard",
                "batteryPercentage",
                "PCI_hardwareVersion",
                "PCI_firmwareVersion",
                "newPin",
                "encPAN",
                "hashPan"
            };


        /// <summary>
        /// Binds the listener to the device service it will answer; nothing else is set up, so
        /// txnType and the static fields start at their defaults.
        /// </summary>
        public MyPosListener(QPOSService apos)
        {
            q_pos = apos;
        }
        //set the transaction amount
        public void onRequestSetAmount()
        {
            // Answers the device's amount request from the shared PinpadService.amnt, with
            // cashback fixed at "00" and the currency argument fixed at "356". For "01" the amount
            // is sent unchanged as a GOODS sale; for "31" and "94" an amount is sent only when it
            // is exactly "00".
            Logg.Info("onRequestSetAmount entered ##########");
             try {
                cashbackAmount = "00";
               
                // txnType is compared by calling Equals on it, so a null txnType throws
                // NullReferenceException, which lands in the SystemException catch below;
                // PinpadService.amnt is then not cleared.
                if (txnType.Equals("01"))
                {
                    amount = PinpadService.amnt;
                    q_pos.setAmount(amount, cashbackAmount, "356", QPOSService.TransactionType.GOODS);
                }
                else if (txnType.Equals("31"))
                {
                    // Only the exact text "00" passes: Replace turns it into "0", which is sent as
                    // a REFUND of "0". Any other value, such as "1500", is only logged and nothing
                    // is sent.
                    if (PinpadService.amnt.Equals("00"))
                    {
                        amount = PinpadService.amnt.Replace("00", "0");
                        q_pos.setAmount(amount, cashbackAmount, "356", QPOSService.TransactionType.REFUND);
                    }
                    else
                    {
                        Logg.Info("onRequestSetAmount ----- invalid transaction amount");
                    }
                  
                    
                   
                }
                else if (txnType.Equals("94"))
                {
                    // Same rule as the refund branch, sent as RESERVE_GOODS: "00" becomes "0", and
                    // anything else is logged and not sent.
                    if (PinpadService.amnt.Equals("00"))
                    {
                        amount = PinpadService.amnt.Replace("00", "0");
                        q_pos.setAmount(amount, cashbackAmount, "356", QPOSService.TransactionType.RESERVE_GOODS);
                    }
                    else
                    {
                        Logg.Info("onRequestSetAmount ----- invalid transaction amount");
                    }
                   
                }

                // Clears the shared amount after every branch, including the logged ones and an
                // unknown txnType. A second amount request in the same transaction therefore sees
                // an empty string, and with txnType "01" that empty value is what gets sent.
                PinpadService.amnt = string.Empty;
            } catch (InvalidOperationException operationException)
            {
                Logg.Info("onRequestSetAmount error occured : " + operationException.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onRequestSetAmount error occured : " + ioException.Message);
            }
            catch (SystemException systemException)
            {
                Logg.Info("onRequestSetAmount error occured : " + systemException.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("onRequestSetAmount error occured : " + exx.Message);
            }


        }
        /// <summary>
        /// Records the device error and marks the device as heard from; resultFlag ends false for
        /// OTHER_ERROR, CMD_TIMEOUT and INVALID_OPERATION_TCP_MODE and true for every other error.
        /// </summary>
        public async void onError(QPOSService.Error errorState)
        {
            // Set even on error, because receiving any error callback means the device answered.
            isConnected = 1;
            try
            {
                errormsg = errorState;
                Logg.Info("onError occured #### status ::: " + errorState.ToString());
                if (errorState == QPOSService.Error.OTHER_ERROR || errorState == QPOSService.Error.CMD_TIMEOUT
                    || errorState == QPOSService.Error.INVALID_OPERATION_TCP_MODE)
                {
                    resultFlag = false;
                    // Returning early skips the true assignment below, so the three listed errors
                    // are the only ones that leave resultFlag false.
                    return;
                }
                resultFlag = true;
            }
            catch (InvalidOperationException operationException)
            {
                Logg.InfoFormat("onError #### error state occured : {0} and message : {1} ", errorState, operationException.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.InfoFormat("onError #### error state occured : {0} and message : {1} ", errorState, ioException.Message);
            }
            catch (SystemException systemException)
            {
                Logg.InfoFormat("onError #### error state occured : {0} and message : {1} ", errorState, systemException.Message);
            }
            catch (Exception exx)
            {
                Logg.InfoFormat("onError #### error state occured : {0} and message : {1} ", errorState, exx.Message);
            }

        }
        /// <summary>
        /// Stores the display request and sets resultFlag false for the seven prompts listed and
        /// true for any other prompt; nothing is drawn on a screen here.
        /// </summary>
        public async void onRequestDisplay(QPOSService.Display displayMsg)
        {
            isConnected = 1;
            try
            {
                display_msg = displayMsg;
                Logg.Info("onRequestDisplay entered##### display ::: " + display_msg.ToString());
                if (displayMsg == QPOSService.Display.INPUT_PIN_ING || displayMsg == QPOSService.Display.REMOVE_CARD ||
                    displayMsg == QPOSService.Display.PROCESSING || displayMsg == QPOSService.Display.CLEAR_DISPLAY_MSG
                    || displayMsg == QPOSService.Display.PIN_OK || displayMsg == QPOSService.Display.MSR_DATA_READY || displayMsg == QPOSService.Display.CARD_REMOVED)
                {
                    resultFlag = false;
                    return;
                }
                resultFlag = true;
            }
            catch (InvalidOperationException opxs)
            {
                Logg.InfoFormat("onError #### display status occured : {0} and error message : {1} ", displayMsg, opxs.Message);
            }
            catch (System.IO.IOException ioExcp)
            {
                Logg.InfoFormat("onError #### display status occured : {0} and error message : {1} ", displayMsg, ioExcp.Message);
            }
            catch (ArgumentException argsex)
            {
                Logg.InfoFormat("onError #### display status occured : {0} and error message : {1} ", displayMsg, argsex.Message);
            }
            catch (Exception exx)
            {
                Logg.InfoFormat("onError #### display status occured : {0} and error message : {1} ", displayMsg, exx.Message);
            }
        }
        /// <summary>
        /// Copies five known keys from a card result dictionary into the static card fields,
        /// ignores all other keys, raises async_call and always returns an empty string. A missing
        /// key is simply skipped, but a null value makes the .Length in the log line throw; the
        /// exception is logged, async_call keeps its old value, and fields already copied in the
        /// loop keep their new values.
        /// </summary>
        private string PacketTradeResultData(Dictionary<string, string> McrHash)
        {
            try
            {

                Logg.Info("PacketTradeResultData entered ###########");
                Logg.Debug("PacketTradeResultData McrHash value ::: " + McrHash.Values);
                foreach (string keyVal in McrHash.Keys)
                {
                    // Keys are matched exactly and case sensitively with ==; the encTrack2 entry
                    // is the one that fills track2data.
                    if (keyVal == "maskedPAN")
                    {
                        MyPosListener.maskedPAN = McrHash[keyVal];
                        Logg.Info("PacketTradeResultData --------maskedPAN Length : " + MyPosListener.maskedPAN.Length);
                    }
                    else if (keyVal == "cardholderName")
                    {
                        MyPosListener.Cardholder = McrHash[keyVal];
                        Logg.Info("PacketTradeResultData --------CardHolder Name : " + MyPosListener.Cardholder.Length);
                    }
                    else if (keyVal == "expiryDate")
                    {
                        MyPosListener.expirydate = McrHash[keyVal];
                        Logg.Info("PacketTradeResultData --------Expiry date : " + MyPosListener.expirydate.Length);
                    }
                    else if (keyVal == "encTrack2")
                    {
                        MyPosListener.track2data = McrHash[keyVal];
                        Logg.Info("PacketTradeResultData --------Track2Data value : " + MyPosListener.track2data.Length);
                    }
                    else if (keyVal == "pinBlock")
                    {
                        MyPosListener.pinblk = McrHash[keyVal];
                        Logg.Info("PacketTradeResultData --------Pinblock value : " + MyPosListener.pinblk.Length);
                    }

                }
                // Raised only after the loop ends without an exception, even when none of the five
                // keys were present.
                MyPosListener.async_call = true;
            }
            catch (InvalidOperationException operationException)
            {
                Logg.Info("PacketTradeResultData error occured : " + operationException.Message);

            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("PacketTradeResultData error occured : " + ioException.Message);

            }
            catch (ArgumentException argEx)
            {
                Logg.Info("PacketTradeResultData error occured : " + argEx.Message);

            }
            catch (KeyNotFoundException keyNotFound)
            {
                Logg.Info("PacketTradeResultData error occured : " + keyNotFound.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("PacketTradeResultData error occured : " + exx.Message);

            }
            return "";
        }
        //this method will be triggered at the begining of the transaction
        public async void onDoTradeResult(QPOSService.DoTradeResult result, Dictionary<String, String> decodeData)
        {
            // Reacts to card detection: only ICC starts EMV, and only MCR, MULTIPLE_CARDS and the
            // two NFC results unpack card data. Every other result only builds a message that is
            // logged at Debug level.
            isConnected = 1;
            try
            {
                Logg.Info("onDoTradeResult entered ####### result :  " + result.ToString());

                string msg = "";
                if (result == QPOSService.DoTradeResult.NONE)
                {
                    msg = "No card detected. Please insert or swipe card again and press check card.";

                }
                else if (result == QPOSService.DoTradeResult.ICC)
                {
                    msg = "ICC Card Inserted.";
                    // Marks a chip card and asks the device to start EMV processing; no card data
                    // is captured in this branch.
                    unknownAID_flag = true;

                    q_pos.doEmvApp(QPOSService.EmvOption.START);

                }
                else if (result == QPOSService.DoTradeResult.NOT_ICC)
                {
                    msg = "Card Inserted (Not ICC).";
                }
                else if (result == QPOSService.DoTradeResult.BAD_SWIPE)
                {
                    msg = "Bad Swipe. Please swipe again and press check card.";
                }
                else if (result == QPOSService.DoTradeResult.MCR)
                {
                    msg = "\ncard_swiped: \n";
                    // The helper always returns an empty string, so the logged message is just the
                    // header, and the card values reach the static fields instead.
                    msg += PacketTradeResultData(decodeData);
                }
                else if (result == QPOSService.DoTradeResult.MULTIPLE_CARDS)
                {
                    msg = "\ncard_swiped: \n";
                    msg = PacketTradeResultData(decodeData);
                }
                else if (result == QPOSService.DoTradeResult.NFC_ONLINE || result == QPOSService.DoTradeResult.NFC_OFFLINE)
                {
                    msg = "\ntap card: \n";
                    // Contactless results unpack card data the same way and then send a fixed TLV
                    // string back to the device with sendNfcProcessResult, whatever the card
                    // returned.
                    msg = PacketTradeResultData(decodeData);
                    String tvl =
                            "8A02303091100102030405060708000000000000000072189F180400000001860F8C2400000A8E081122334455667788";
                    q_pos.sendNfcProcessResult(tvl);

                }

                else if (result == QPOSService.DoTradeResult.NO_RESPONSE)
                {
                    msg = " card_no_response";
                }
                else if (result == QPOSService.DoTradeResult.NO_UPDATE_WORK_KEY)
                {
                    msg = "device no update work key!";

                }
                else if (result == QPOSService.DoTradeResult.COMM_ERROR)
                {
                    msg = "please insert or swipe";
                }
                Logg.Debug("onDoTradeResult content message : " + msg);

            }
            catch (InvalidOperationException operationException)
            {
                Logg.Info("onDoTradeResult error occured : " + operationException.Message);

            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onDoTradeResult error occured : " + ioException.Message);

            }
            catch (ArgumentException argEx)
            {
                Logg.Info("onDoTradeResult error occured : " + argEx.Message);

            }
            catch (KeyNotFoundException keyNotFound)
            {
                Logg.Info("onDoTradeResult error occured : " + keyNotFound.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("onDoTradeResult error occured : " + exx.Message);

            }
        }

        /// <summary>
        /// Logs every application the card offers and always chooses index 0, the first one,
        /// without comparing names; the select is sent even when the list is empty. A null list
        /// throws out of the method, because there is no catch here.
        /// </summary>
        public void onRequestSelectEmvApp(List<string> appList)
        {
            isConnected = 1;
            for (int i = 0; i < appList.Count; i++)
            {
                Logg.Debug("onRequestSelectEmvApp ----- appLists: " + appList[i]);
            }
            q_pos.selectEmvApp(0); // index 0

        }


        /// <summary>
        /// Confirms the transaction to the device at once and unconditionally; no one is asked, so
        /// the flag passed is always true.
        /// </summary>
        public void onRequestFinalConfirm()
        {
            Logg.Info("qpos_getcardinfo---- onRequestFinalConfirm entered #######");
            isFinalConfirm = true;
            q_pos.finalConfirm(isFinalConfirm);
        }
        public async void onRequestException()
        {
            Logg.Info("onRequestException entered #######");
        }
        /// <summary>
        /// PIN data from the CVM step goes through the same five-key copy, so a pinBlock entry
        /// updates pinblk and async_call is raised as it is for card data.
        /// </summary>
        public async void onCvmPinResult(Dictionary<string, string> cvmpinData)
        {
            try
            {
                Logg.Info("onCvmPinResult entered ###### " + cvmpinData.Values);

                PacketTradeResultData(cvmpinData);
            }
            catch (InvalidOperationException ex)
            {
                Logg.Info("onCvmPinResult error occured : " + ex.Message);
            }
            catch (System.IO.IOException ex)
            {
                Logg.Info("onCvmPinResult error occured : " + ex.Message);
            }
            catch (Exception ex)
            {
                Logg.Info("onCvmPinResult error occured : " + ex.Message);
            }

        }
        /// <summary>
        /// Only firmwareVersion is read from the info dictionary; if the key is absent, the
        /// KeyNotFoundException is logged and posInfo keeps its previous value.
        /// </summary>
        public async void onQposInfoResult(Dictionary<string, string> posInfoData)
        {
            isConnected = 1;
            try
            {

                posInfo = posInfoData["firmwareVersion"];
                Logg.Info("onQposInfoResult entered ########## infoData Length : " + posInfo.Length);

            }
            catch (KeyNotFoundException keyNotFound)
            {
                Logg.Info("onQposInfoResult error occured : " + keyNotFound.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onQposInfoResult error occured : " + ioException.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("onQposInfoResult error occured : " + exx.Message);
            }
        }
        /// <summary>
        /// Shows a line of text on the reader's screen. The string becomes ASCII bytes and then hex
        /// text: "OK" gives bytes 0x4F 0x4B and hex 4F4B, with the letter case Util.byteArray2Hex
        /// uses. lcdShowCustomDisplay receives that hex with the fixed arguments shown.
        /// </summary>
        public void displayMessage(string strr)
        {
            try
            {
                char[] chrAry = strr.ToArray();
                ASCIIEncoding ascii = new ASCIIEncoding();
                byte[] byteArry = new byte[chrAry.Length];
                // ASCIIEncoding replaces any character outside the 7-bit range with '?'. A null
                // string is rejected by the LINQ ToArray with ArgumentNullException and logged
                // through the ArgumentException catch.
                string line1 = Util.byteArray2Hex(ascii.GetBytes(chrAry));
                q_pos.lcdShowCustomDisplay(QPOSService.LcdModeAlign.DISPLAY_MODE_CHINESE, line1, 2);
            }
            catch (IndexOutOfRangeException idException)
            {
                Logg.Info("DisplayMessage ---- error occured : " + idException.Message);
            }
            catch (ArgumentException argsex)
            {
                Logg.Info("DisplayMessage ---- error occured : " + argsex.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("DisplayMessage ---- error occured : " + ioException.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("DisplayMessage ---- error occured : " + exx.Message);
            }
        }
        /// <summary>
        /// Runs when the device asks for online processing. It shows a keep-card message, decodes
        /// the ICC TLV through anlysEmvIccData, copies masked PAN, encrypted track 2 and PIN block
        /// into the static fields, and then raises async_call. No answer is sent back to the device
        /// from here.
        /// </summary>
        public void onRequestOnlineProcess(String tlv)
        {
            try
            {
                Logg.Info("onRequestOnlineProcess entered ####################");
                // Trim only strips the ends, so the embedded newline is kept and passed on to the
                // display.
                string Msg = ("DO NOT REMOVE\nCARD").Trim();
                displayMessage(Msg);
                Dictionary<string, string> dD = q_pos.anlysEmvIccData(tlv);
                // All three keys are required: a missing one throws KeyNotFoundException before
                // async_call is raised, and any field assigned before it has already been
                // overwritten.
                maskedPAN = dD["maskedPAN"];
                track2data = dD["encTrack2"];
                pinblk = dD["pinBlock"];
                Logg.Info("onRequestOnlineProcess ----MASKED PAN Length : " + maskedPAN.Length);
                // Unlike the other lines here, this Debug line writes the masked PAN itself rather
                // than its length.
                Logg.Debug("onRequestOnlineProcess ----MASKED PAN : " + maskedPAN);
                Logg.Info("onRequestOnlineProcess ----TRACK2DATA Length : " + track2data.Length);
                Logg.Info("onRequestOnlineProcess ----PINBLOCK Length : " + pinblk.Length);
                async_call = true;
            }
            catch (KeyNotFoundException keyNotFound)
            {
                Logg.Info("onRequestOnlineProcess error occured : " + keyNotFound.Message);
            }
            catch (ArgumentException argsex)
            {
                Logg.Info("onRequestOnlineProcess error occured : " + argsex.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onRequestOnlineProcess error occured : " + ioException.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("onRequestOnlineProcess error occured : " + exx.Message);
            }

        }
        /// <summary>
        /// Always reports the server as connected, without checking any link.
        /// </summary>
        public void onRequestIsServerConnected()
        {
            Logg.Info("onRequestIsServerConnected entered #######");
            isConnected = 1;
            q_pos.isServerConnected(true);
        }
        public async void onRequestTime()
        {
            Logg.Info("onRequestTime entered ######");
            try {

                isConnected = 1;
                // Sends local time as 14 digits, from a four-digit year down to seconds, using a
                // 24-hour clock.
                string terminalTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                q_pos.sendTime(terminalTime);
               }
            catch (ArgumentException argsex)
            {
                Logg.Info("onRequestTime error occured : " + argsex.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onRequestTime error occured : " + ioException.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("onRequestTime error occured : " + exx.Message);
            }

        }
        /// <summary>
        /// Stores the final EMV outcome and reads tag 9F27 into PinpadService.qpos_9F27tag. When
        /// PinpadService.qpos_tag72 starts with "72", it also reads DF31 into
        /// PinpadService.qpos_df31. It then clears the amounts and raises arpc_wait; an exception
        /// from a tag read skips those last steps.
        /// </summary>
        public void onRequestTransactionResult(QPOSService.TransactionResult transactionResult)
        {
            try
            {
                arpc_transactionresult = transactionResult;

                Logg.Info("onRequestTransactionResult entered ######## transaction respone : " + arpc_transactionresult);


                PinpadService.qpos_9F27tag = q_pos.getICCTag(0, 1, "9F27");

                // Only text beginning with "72" triggers the DF31 read; null, empty or any other
                // prefix skips it. The log lines need a "tlv" key in the result, and a missing key
                // ends in the last catch.
                if (!String.IsNullOrEmpty(PinpadService.qpos_tag72) && PinpadService.qpos_tag72.StartsWith("72"))
                {
                    PinpadService.qpos_df31 = q_pos.getICCTag(0, 1, "DF31");
                    Logg.Info("get_status_emvtxn -------- DF31 length : " + PinpadService.qpos_df31["tlv"].Length);
                    Logg.Debug("get_status_emvtxn -------- DF31 : " + PinpadService.qpos_df31["tlv"]);

                }

                // Both branches set the same flag: true for CANCEL, ONLINE_REQUEST,
                // ONLINE_TIMEOUT, CARD_NOT_SUPPORTED, TERMINATED, CARD_BLOCKED and
                // INVALID_ICC_DATA. Any other result, APPROVED and DECLINED included, leaves
                // resultFlag as an earlier callback set it.
                if (arpc_transactionresult == QPOSService.TransactionResult.CANCEL || arpc_transactionresult == QPOSService.TransactionResult.ONLINE_REQUEST || arpc_transactionresult == QPOSService.TransactionResult.ONLINE_TIMEOUT)
                {
                    resultFlag = true;

                }
                else if (arpc_transactionresult == QPOSService.TransactionResult.CARD_NOT_SUPPORTED || arpc_transactionresult == QPOSService.TransactionResult.TERMINATED || arpc_transactionresult == QPOSService.TransactionResult.CARD_BLOCKED || arpc_transactionresult == QPOSService.TransactionResult.INVALID_ICC_DATA)
                {
                    resultFlag = true;
                }

                // Clears both amount strings for every outcome; only onRequestSetAmount fills
                // amount again.
                amount = "";
                cashbackAmount = "";
                // Raised last, so it is only set when every tag read above has succeeded.
                arpc_wait = true;
            }
            catch (InvalidOperationException opex)
            {
                Logg.Info("onRequestTransactionResult error occured : " + opex.Message);
            }
            catch (ArgumentException argsex)
            {
                Logg.Info("onRequestTransactionResult error occured : " + argsex.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onRequestTransactionResult error occured : " + ioException.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("onRequestTransactionResult error occured : " + exx.Message);
            }

        }
        public async void onRequestTransactionLog(String tlv)
        {
            // Only the length of the log TLV is recorded; a null tlv throws, because there is no
            // catch here.
            Logg.Info("onRequestTransactionLog entered ###### tlv Length : " + tlv.Length);
         }
        /// <summary>
        /// Batch data raises async_call just as card capture does; the TLV itself is only logged,
        /// in full at Debug level and as a length at Info.
        /// </summary>
        public async void onRequestBatchData(String tlv)
        {
            isConnected = 1;
            Logg.Debug("onRequestBatchData entered ###### tlv data : " + tlv);
            Logg.Info("onRequestBatchData entered ####### tlv Length : " + tlv.Length);
            async_call = true;
        }
        /// <summary>
        /// Maps nine transaction results to their enum names and returns an empty string for any
        /// other result. As a side effect it overwrites arpc_transactionresult, so a call made for
        /// logging also changes the stored outcome. "0" is returned only when an exception is
        /// caught.
        /// </summary>
        public string TransactionResultReturn(QPOSService.TransactionResult type)
        {
            string ret = "";
            try
            {
                arpc_transactionresult = type;
                Logg.Info("TransactionResultReturn entered ######### result : " + arpc_transactionresult);

                switch (type)
                {
                    case QPOSService.TransactionResult.APPROVED:
                        ret = "APPROVED";
                        break;
                    case QPOSService.TransactionResult.DECLINED:
                        ret = "DECLINED";
                        break;
                    case QPOSService.TransactionResult.CANCEL:
                        ret = "CANCEL";
                        break;
                    case QPOSService.TransactionResult.CAPK_FAIL:
                        ret = "CAPK_FAIL";
                        break;
                    case QPOSService.TransactionResult.DEVICE_ERROR:
                        ret = "DEVICE_ERROR";
                        break;
                    case QPOSService.TransactionResult.CARD_NOT_SUPPORTED:
                        ret = "CARD_NOT_SUPPORTED";
                        break;
                    case QPOSService.TransactionResult.MISSING_MANDATORY_DATA:
                        ret = "MISSING_MANDATORY_DATA";
                        break;
                    case QPOSService.TransactionResult.NFC_TERMINATED:
                        ret = "NFC_TERMINATED";
                        break;
                    case QPOSService.TransactionResult.TRANSACTION_NOT_ALLOWED_AMOUNT_EXCEED:
                        ret = "TRANSACTION_NOT_ALLOWED_AMOUNT_EXCEED";
                        break;

                }
                return ret;
            }
            catch (InvalidOperationException opex)
            {
                Logg.Info("TransactionResultReturn error occured : " + opex.Message);
                return "0";
            }
            catch (ArgumentException argsex)
            {
                Logg.Info("TransactionResultReturn error occured : " + argsex.Message);
                return "0";
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("TransactionResultReturn error occured : " + ioException.Message);
                return "0";
            }
            catch (Exception exx)
            {
                Logg.Info("TransactionResultReturn error occured : " + exx.Message);
                return "0";
            }
        }
        public async void onRequestNFCBatchData(QPOSService.TransactionResult type, String tlv)
        {
            Logg.Info("onRequestNFCBatchData entered #####");
            // Going through TransactionResultReturn also replaces arpc_transactionresult with the
            // contactless outcome; the TLV is not decoded here.
            string str = "transaction result:   " + TransactionResultReturn(type);
            str = str + tlv;
        }
        public void onRequestQposConnected()
        {
            Logg.Info("onRequestQposConnected entered ######");
            isConnected = 1;
        }
        public void onRequestQposDisconnected()
        {
            // The only place this class sets isConnected to 0; the next callback that marks the
            // device as heard from sets it back to 1.
            isConnected = 0;
            Logg.Info("onRequestQposDisConnected entered ######");
        }
        public void onRequestNoQposDetected()
        {
            Logg.Info("onRequestNoQposDetected entered ######");
        }
        public async void onRequestWaitingUser()
        {
            Logg.Info("onRequestWaitingUser entered #########");
        }
        public void onRequestSetPin()
        {
            Logg.Info("onRequestSetPin entered###########");
        }
        public void onRequestSetCvmPin()
        {
            Logg.Info("onRequestSetCvmPin entered #########");
        }
        public async void onReturnCustomConfigResult(bool isSuccess, String result)
        {
            Logg.Info("onReturnCustomConfigResult entered #######");
            // The flag and the result text are joined with no separator between them.
            Logg.Debug("onReturnCustomConfigResult response : " + isSuccess + result);
        }
        public async void onReturnQrCodeResult(bool isSuccess)
        {
            
        }
        public async void onReturnUpdateFirmwareResult(bool isSuccess, String result)
        {
            Logg.Info("onReturnUpdateFirmwareResult entered #######");
        }
        public async void onReturnUpdateEmvConfigResult(bool isSuccess, String result)
        {
            Logg.Info("onReturnUpdateEmvConfigResult entered #######");
        }
        public void onRequestCalculateMac(String calMac)
        {
        }
        public void onGetCardNoResult(String cardNo)
        {
        }
        public void onReturniccCashBack(Hashtable result)
        {
        }
        public void onReturnSetSleepTimeResult(bool isSuccess)
        {
        }
        public void onReturnApduResult(Boolean isSuccess, String apdu, int apduLen)
        {
        }
        public void onReturnPowerOffIccResult(Boolean isSuccess)
        {
        }
        public void onReturnPowerOnIccResult(Boolean isSuccess, String ksn, String atr, int atrLen)
        {
        }
        public void onReturnApduNFCResult(Boolean isSuccess, String apdu, int apduLen)
        {
        }
        public async void onReturnPowerOffNFCResult(Boolean isSuccess)
        {
            String msg = "NFC power_off:" + (isSuccess ? "SUCCESS" : "Fail");
           }
        public async void onReturnPowerOnNFCResult(Boolean isSuccess, String ksn, String atr, int atrLen)
        {
            String msg = "NFC power_on:";
            msg += isSuccess ? "SUCCESS" : "Fail";
            msg += "\n";
            msg += "ksn:" + ksn + "\nATR (" + atrLen + "): " + atr;
            
        }
        public async void onReturnGetPinResult(Dictionary<String, String> result)
        {
            Logg.Info("onReturnGetPinResult entered ########");
            // A null dictionary already throws on this line, before the try; inside the try, only
            // three exception types are caught, and the helper handles its own exceptions.
            Logg.Debug("onReturnGetPinResult entered ######### " + result.Values);
            try {
                isConnected = 1;
                // PIN entry results go through the same five-key copy as card results, so pinBlock
                // updates pinblk and async_call is raised.
                string msg = "get pin result\n" + PacketTradeResultData(result);

               }
            catch (InvalidOperationException opex)
            {
                Logg.Info("onReturnGetPinResult error occured : " + opex.Message);
            }
            catch (ArgumentException argsex)
            {
                Logg.Info("onReturnGetPinResult error occured : " + argsex.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onReturnGetPinResult error occured : " + ioException.Message);
            }
        }
        public async void onReturnReversalData(String tlv)
        {
            isConnected = 1;
            // Debug writes the full reversal TLV, while Info writes only its length.
            Logg.Debug("onReturnReversalData entered ######### tlv Length : " + tlv);
            Logg.Info("onReturnReversalData entered ######### tlv Length : " + tlv.Length);
        }
        public void onRequestUpdateWorkKeyResult(QPOSService.UpdateInformationResult result)
        {
            // The work-key update result is only logged.
            Logg.Info("onRequestUpdateWorkKeyResult entered ######### updateResult : " + result);
        }
        public async void onReturnUpdateFirmwareResult(QPOSService.UpdateInformationResult result)
        {
            Logg.Info("onReturnUpdateFirmwareResult entered ###### response : " + result);
            string msg = "";
            string title = "";
            // Turns the update result into a short status word; a result missing from the switch
            // leaves the word empty.
            switch (result)
            {
                case QPOSService.UpdateInformationResult.UPDATE_SUCCESS:
                    msg = "SUCCESS";
                    break;
                case QPOSService.UpdateInformationResult.UPDATE_FAIL:
                    msg = "FAIL";
                    break;
                case QPOSService.UpdateInformationResult.UPDATE_PACKET_VEFIRY_ERROR:
                    msg = "PACKET VERIFY ERROR";
                    break;
                case QPOSService.UpdateInformationResult.UPDATE_LOW_POWER:
                    msg = "LOW POWER";
                    break;
                case QPOSService.UpdateInformationResult.RECONNECTIONG:
                    msg = "RECONNECTIONG";
                    break;

            }
            title = title + "Firmware Update status: " + msg + "\n";
        }
        public void onRequestSignatureResult(byte[] paras)
        {
        }
        public async void onQposIdResult(Dictionary<String, String> posIdTable)
        {
            Logg.Info("onQposIdResult entered #######");
            isConnected = 1;
            try {
                // The key is looked up twice when present. A present but null value becomes an
                // empty string, while a missing key is caught and logged with posId unchanged.
                posId = posIdTable["posId"] == null ? "" : posIdTable["posId"];

               }
            catch (KeyNotFoundException keyNotFound)
            {
                Logg.Info("onQposIdResult error occured : " + keyNotFound.Message);
            }
            catch (ArgumentException argsex)
            {
                Logg.Info("onQposIdResult error occured : " + argsex.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onQposIdResult error occured : " + ioException.Message);
            }

        }
        public async void onQposRSAResult(String rsaPubkey)
        {
          }
        public void onReturnSetMasterKeyResult(bool isSuccess)
        {
            Logg.Info("onReturnSetMasterKeyResult entered ####### status : " + isSuccess);
            // Stores the device's answer to the master key load as a plain success flag.
            masterkeyRes = isSuccess;
        }
        public void onReturniccCashBack(Dictionary<String, String> result)
        {
            Logg.Info("onReturniccCashBack entered #######");
            Logg.Debug("onReturniccCashBack result   : " + result);
        }
        public async void onReturnSendDeviceCommandString(bool isSuccess)
        {
            string result = isSuccess ? "SUCCESS" : "FAIL";
            Logg.Info("onReeturnSendDeviceCommandString entered ######" + result);
        }
        public async void onReturnANFCpduResult(Boolean isSuccess, String apdu, int apduLen)
        {
            Logg.Info("onReturnANFCpduResult entered #########");
            String msg = isSuccess ? "SUCCESS" : "FAIL";
            if (isSuccess)
            {
                msg += "\n";
                msg += "recv:" + apduLen + "\n" + apdu;
            }
        }
        public async void onSearchMifareCardResult(Dictionary<String, String> cardData)
        {
            Logg.Info("onSearchMifareCardResult entered ########");
            
            string temps = "";
            foreach (var item in cardData)
            {
                temps += item.Key + " : " + item.Value + ", ";
            }
           
        }
        public async void onBatchReadMifareCardResult(String msg,
                                                Dictionary<string, String> cardData)
        {
            msg += "\r\n";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
            
        }
        public async void onBatchWriteMifareCardResult(String msg,
                                            Dictionary<string, String> cardData)
        {
            msg += "\r\n";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
         }
        public async void onFinishMifareCardResult(bool flag)
        {
        }
        public async void onVerifyMifareCardResult(bool flag)
        {
           }
        public async void onReadMifareCardResult(Dictionary<string, string> cardData)
        {
            String msg = "";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
            
        }
        public async void onWriteMifareCardResult(bool flag)
        {
           
        }
        public async void onOperateMifareCardResult(Dictionary<String, String> cardData)
        {
            string msg = "";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
            
        }
        public async void getMifareCardVersion(Dictionary<String, String> cardData)
        {
            String msg = "";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
           
        }
        public async void getMifareReadData(Dictionary<String, String> cardData)
        {
            String msg = "";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
            
        }
        public async void getMifareFastReadData(Dictionary<String, String> cardData)
        {
            String msg = "";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
            
        }
        public async void writeMifareULData(String cardData)
        {
           
        }
        public async void verifyMifareULData(Dictionary<String, String> cardData)
        {
            string msg = "";
            foreach (var item in cardData)
            {
                msg += item.Key + " : " + item.Value + ", ";
            }
            
        }
        public async void transferMifareData(String cardData)
        {
           
        }
        /// <summary>
        /// Keeps only the first key check value: the list is copied into a new ArrayList and its
        /// first item is cast to string. Null input (from AddRange) and an empty list (from the
        /// indexer) both end in the ArgumentException catch, and a non-string first item ends in
        /// the last catch; in each case dummykcv_old keeps its old value.
        /// </summary>
        public void onGetKeyCheckValue(ArrayList data)
        {
            try
            {
                Logg.Info("onGetKeyCheckValue entered ##########");

                ArrayList diclist = new ArrayList();
                diclist.AddRange(data);
                dummykcv_old = (string)diclist[0];

              }
            catch (IndexOutOfRangeException indexException)
            {
                Logg.Info("onGetKeyCheckValue error occured : " + indexException.Message);
            }
            catch (ArgumentException argsex)
            {
                Logg.Info("onGetKeyCheckValue error occured : " + argsex.Message);
            }
            catch (System.IO.IOException ioException)
            {
                Logg.Info("onGetKeyCheckValue error occured : " + ioException.Message);
            }
            catch (Exception exx)
            {
                Logg.Info("onGetKeyCheckValue error occured : " + exx.Message);
            }
        }
    }
}
