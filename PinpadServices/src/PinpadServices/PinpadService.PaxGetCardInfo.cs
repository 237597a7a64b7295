/*
 * Reads one card on a PAX pinpad, by magnetic swipe or by contact chip, takes a PIN block for it
 * and returns the results as one pipe-delimited string. The method first sets up the device and
 * loads the PIN and data keys unless they are "#". It then polls both readers once a second for up
 * to a minute. A swipe is parsed from tracks 1 and 2. A chip card goes through EMV preprocessing,
 * tag reads, the terminal version and usage checks, transaction start and chip-data framing.
 * hsmmode chooses how track 2 is read and returned and whether the PAN is masked, and state is
 * shared with the partial class through fields such as cardno, name, expdt, track2data, msk_pan,
 * cardType and expiredCard.
 */
using System;
using System.Linq;
using System.Text;
using com.pax.mposapi.DataModel;
using System.IO;
using System.Web;
using System.ServiceModel;
using log4net;
using log4net.Layout;
using System.Diagnostics;
using System.Management;

namespace PinpadServices
{
    public partial class PinpadService : IPinpadService
    {
        /// <summary>
        /// Takes hsmmode (compared against "0" to "3"), the PPK and DPK ("#" skips loading), the
        /// amount as an integer string used only on the chip path, an EMV transaction type, and
        /// emode, which only picks the prompt text. A swipe returns eight fields,
        /// "1|GET|PAN|expiry|track2|name|PIN block|serial". A chip read appends the framed chip
        /// data, the fixed counter and the PAN sequence number. Failures return "0" or an "Error:-"
        /// code. Exceptions other than PedException and MagException leave the method.
        /// </summary>
        public string pax_getcardinfo(string hsmmode, string PPK, string DPK, string amount, string txnType, string emode)
        {
            
            string sRet = null;
            string SerialNumber = null;
            string getCounter = null;
            string panSequenceNumber = null;
            byte[] termInfoResp = null;
            string oddEvenParity = null;
            string amt = amount;
            // pvv collects the PIN block as hex. It starts empty so that a run in which no PIN was
            // taken is caught by the empty checks before any reply is built.
            string pvv = "";
            PinpadService.Logg.Info("pax_getcardinfo:  INFO : Entered");

            bool swiped = false;
            string GetChipdata = null;
            long timeout = 20000;
            long time_ms = Convert.ToInt64(DateTime.Now.Millisecond);
            try
            {
                // Device setup runs before any key load or card wait. The serial number read here
                // becomes the eighth field of both reply forms.
                config_Pax();
                baseSystem.beep();
                SerialNumber = baseSystem.readSN();
                ui.scrCls();
                termInfoResp = baseSystem.getTermInfo();

                oddEvenParity = "";
                // The PPK is loaded with key type "3" and the DPK with "2". When pax_load_key
                // reports "0", that same "0" is returned at once, so the caller sees the card-read
                // failure code before any card is asked for.
                if (PPK != "#")
                {
                    sRet = pax_load_key("3", PPK);
                    if (sRet == "0")
                    {
                        return sRet;
                    }
                }
                if (DPK != "#")
                {
                    sRet = pax_load_key("2", DPK);
                    if (sRet == "0")
                    {
                        return sRet;
                    }

                }

                // A prompt is shown only when the first terminal-info byte is 0x23. emode "051"
                // asks for an insert, "021" or "801" for a swipe, and any other emode shows
                // nothing.
                if (termInfoResp[0] == 0x23)
                {
                    if (emode == "051")
                    {
                        ui.scrShowText("%P1010%F1 Insert Card");
                    }

                    if (emode == "021" || emode == "801")
                    {
                        ui.scrShowText("%P1010%F1 Swipe Card");
                    }
                }

                string KeyIn = BitConverter.ToString(termInfoResp);


                // The magnetic reader is opened and reset before polling. The swipe branch closes
                // it after PIN entry, and the chip branch closes it before EMV processing.
                mag.magOpen();
                mag.magReset();

                // The deadline is milliseconds since local midnight plus one minute. At
                // 10:15:30.250 that is 36,930,250 + 60,000 = 36,990,250.
                uint uMilliSeconds = Convert.ToUInt32(DateTime.Now.Millisecond);
                uint uSeconds = Convert.ToUInt32(DateTime.Now.Second);
                uint uHours = Convert.ToUInt32(DateTime.Now.Hour);
                uint uMinutes = Convert.ToUInt32(DateTime.Now.Minute);
                // uint conversion
                uint swipe_time_out = (uHours * 3600 * 1000) + (uMinutes * 60 * 1000) + (uSeconds * 1000) + uMilliSeconds + 60000;

                // On each pass the swipe is checked before the chip slot, so a swipe reported
                // while a card is also inserted is taken as a swipe. A detected chip always ends
                // the loop, whatever emvDetect returned, unless iccInit throws.
                while (true)
                {
                    if (mag.magSwiped())
                    {
                        swiped = true;
                        break;
                    }
                    else if (icc.iccDetect(0))
                    {
                        // emvDetect runs before iccInit. A true result sets cardType to 2 below. A
                        // false result leaves cardType as it was and swiped false.
                        bool CardType = emvDetect();

                        // Every iccInit failure, whatever its exception type, is logged, clears
                        // the screen and returns Error:-104. The handlers differ only in the
                        // exception they name.
                        try
                        {
                            icc.iccInit(0);
                        }
                        catch (PinpadNotConnected pnc)
                        {
                            Logg.Info("pax_getCardInfo:  ERR : " + "Error Reading Chip Data : " + pnc.ToString());
                            ui.scrCls();
                            return "Error:-104";
                        }
                        catch (ArgumentException argex)
                        {
                            Logg.Info("pax_getCardInfo:  ERR : " + "Error Reading Chip Data : " + argex.ToString());
                            ui.scrCls();
                            return "Error:-104";
                        }
                        catch (IOException ioex)
                        {
                            Logg.Info("pax_getCardInfo:  ERR : " + "Error Reading Chip Data : " + ioex.ToString());
                            ui.scrCls();
                            return "Error:-104";
                        }
                        catch (SystemException sysex)
                        {
                            Logg.Info("pax_getCardInfo:  ERR : " + "Error Reading Chip Data : " + sysex.ToString());
                            ui.scrCls();
                            return "Error:-104";
                        }
                        catch (Exception ex)
                        {
                            Logg.Info("pax_getCardInfo:  ERR : " + "Error Reading Chip Data : " + ex.ToString());
                            ui.scrCls();
                            return "Error:-104";
                        }

                        if (!CardType)
                        {
                            break;
                        }
                        else
                        {
                            cardType = 2; //Contact Card
                        }
                        break;
                    }
                    // Polling happens once per second. The clock is read after the sleep, so the
                    // final check can fall up to about a second past the deadline.
                    System.Threading.Thread.Sleep(1000);

                    uint uMilliSeconds1 = Convert.ToUInt32(DateTime.Now.Millisecond);
                    uint uSeconds1 = Convert.ToUInt32(DateTime.Now.Second);
                    uint uHours1 = Convert.ToUInt32(DateTime.Now.Hour);
                    uint uMinutes1 = Convert.ToUInt32(DateTime.Now.Minute);
                    // uint conversion
                    uint swipe_time_out1 = (uHours1 * 3600 * 1000) + (uMinutes1 * 60 * 1000) + (uSeconds1 * 1000) + uMilliSeconds1;
                    // Both values are milliseconds since local midnight; a wait that crosses
                    // midnight adds a day to the current time, so the minute still ends it.
                    if (swipe_time_out1 < swipe_time_out - 60000)
                        swipe_time_out1 += 24 * 3600 * 1000;
                    // On timeout only the loop ends. swiped stays false, so control goes on into
                    // the chip branch below rather than returning here.
                    if (swipe_time_out1 >= swipe_time_out)
                    {
                        ui.scrShowText("%P1400%F1Timed Out%P1410");
                        break;
                    }
                }


                // Clearing here also removes the timeout text or the insert/swipe prompt shown
                // during the wait.
                ui.scrCls();

                // swiped is true only when the magnetic reader reported a swipe. Chip insertions
                // and timeouts both take the else branch.
                if (swiped)
                {
                    // Modes "0" and "2" read the tracks with EncryptionMode.NONE. The mode blocks
                    // are separate ifs, so an hsmmode outside "0" to "3" reads no track here yet
                    // still reaches the PIN prompt.
                    if (hsmmode == "0" || hsmmode == "2")
                    {
                        track_clr = mag.magRead(com.pax.mposapi.DataModel.EncryptionMode.NONE, 0);
                        Logg.Debug("pax_getcardinfo:  INFO : " + "Track 1 len" + (track_clr.track1 == null ? 0 : track_clr.track1.Length));
                        if (track_clr.track1 == null)
                        {
                            Logg.Info("pax_getcardinfo:  ERR  : " + "Track 1 is Empty");
                            return "0";			//0 means problem in reading card
                        }
                        // Get Byte data of track1 and convert it into clear track data
                        string track1_data = Encoding.ASCII.GetString(track_clr.track1);
                        // The first character of the track-1 text is dropped before splitting, so
                        // the length checks below apply only to what follows it.
                        track1_data = track1_data.Substring(1);

                        Logg.Debug("pax_getcardinfo:  INFO : Track 2 len" + (track_clr.track2 == null ? 0 : track_clr.track2.Length));
                        if (track_clr.track2 == null)
                        {
                            Logg.Info("pax_getcardinfo:  ERR  : " + "Track 2 is Empty");
                            return "0";			//0 means problem in reading card
                        }

                        // BitConverter yields "34-31-..." for track 2. Joining the parts and
                        // parsing two hex digits per byte rebuilds the original bytes, which are
                        // then read as ASCII. Example: bytes 0x34 0x31 become "34-31", then
                        // "3431", then 0x34 0x31 again, and finally the text "41".
                        string[] tmpStr = System.BitConverter.ToString(track_clr.track2).Split('-');

                        oddEvenParity = "";
                        foreach (string s in tmpStr)
                        {
                            string data1 = s;
                            oddEvenParity += data1;
                        }

                        // oddEvenParity is reused: up to here it holds the hex text of track 2,
                        // and from the next decode on it holds track 2 as ASCII.
                        int track2Len = oddEvenParity.Length;
                        byte[] original2 = new byte[track2Len / 2];
                        for (int i = 0; i < track2Len; i += 2)
                        {
                            original2[i / 2] = Convert.ToByte(oddEvenParity.Substring(i, 2), 16);
                        }
                        oddEvenParity = Encoding.ASCII.GetString(original2);
                        // Fields are copied only when track 1 has at least 45 characters, track 2
                        // at least 21, and each '^' and '=' part meets its minimum length.
                        // Otherwise name, expdt, cardno and track2data keep the values they held
                        // before this call.
                        if (track1_data.Length >= 45 && oddEvenParity.Length >= 21)
                        {
                            // Track 1 splits on '^' into PAN, name and the rest. The name is cut
                            // to 25 characters and expdt is the first four characters of the rest,
                            // so "^NAME...^2512101" gives "2512". The PAN comes from the part of
                            // track 2 before '='.
                            String[] tmp1 = track1_data.Split('^');
                            String[] tmp2 = oddEvenParity.Split('=');
                            if (tmp1[0].Length >= 16 && tmp1[1].Length >= 25 && tmp1[2].Length >= 4
                                && tmp2[0].Length >= 16 && tmp2[1].Length >= 4)

                            {
                                name = tmp1[1].Substring(0, 25);
                                expdt = tmp1[2].Substring(0, 4);
                                cardno = tmp2[0];

                                // Mode "0" returns track 2 as plain text. Mode "2" returns the
                                // Base64 of its UTF-8 bytes, so "12=3" becomes "MTI9Mw==".
                                if (hsmmode == "0")
                                {
                                    track2data = oddEvenParity;
                                }
                                else if (hsmmode == "2")
                                {
                                    track2data = Convert.ToBase64String(Encoding.UTF8.GetBytes(oddEvenParity));
                                }
                            }
                        }
                    }
                    if (hsmmode == "1")
                    {
                        // Mode "1" reads with EncryptionMode.TDK and argument 3. Track 2 is kept
                        // as the joined hex string and is not decoded, and the PAN is taken from
                        // track 1 instead.
                        track_bcd = mag.magRead(com.pax.mposapi.DataModel.EncryptionMode.TDK, 3);
                        Logg.Debug("pax_getcardinfo:  INFO : " + "Track 1 len" + (track_bcd.track1 == null ? 0 : track_bcd.track1.Length));
                        if (track_bcd.track1 == null)
                        {
                            Logg.Info("pax_getcardinfo:  ERR  : " + "Track 1 is Empty");
                            return "0";			//0 means problem in reading card
                        }
                        // Get Byte data of track1 and convert it into clear track data
                        string track1_data = Encoding.ASCII.GetString(track_bcd.track1);
                        track1_data = track1_data.Substring(1);

                        Logg.Debug("pax_getcardinfo:  INFO : " + "Track 2 len" + (track_bcd.track2 == null ? 0 : track_bcd.track2.Length));
                        if (track_bcd.track2 == null)
                        {
                            Logg.Info("pax_getcardinfo:  ERR  : " + "Track 2 is Empty");
                            return "0";			//0 means problem in reading card
                        }
                        string[] tmpStr = System.BitConverter.ToString(track_bcd.track2).Split('-');
                        oddEvenParity = "";
                        foreach (string s in tmpStr)
                        {
                            string data1 = s;
                            oddEvenParity += data1;
                        }
                        // This length test applies to the hex string, two characters per byte, so
                        // at least 21 characters means at least 11 track-2 bytes: 11 bytes give 22
                        // and 10 bytes give only 20.
                        if (track1_data.Length >= 45 && oddEvenParity.Length >= 21)
                        {
                            String[] tmp1 = track1_data.Split('^');

                            if (tmp1[0].Length >= 16 && tmp1[1].Length >= 25 && tmp1[2].Length >= 4

                                )

                            {
                                name = tmp1[1].Substring(0, 25);
                                expdt = tmp1[2].Substring(0, 4);
                                cardno = tmp1[0];
                                track2data = oddEvenParity;

                            }
                        }
                        // Masking keeps the first six and last four digits. A 16-digit PAN gives a
                        // PadLeft width of 6, so "XXXXXX", and 6 + 6 + 4 = 16 characters. It runs
                        // even when the checks above failed, using whatever cardno holds.
                        msk_pan = cardno.Substring(0, 6) + "X".PadLeft(cardno.Length - 10, 'X') + cardno.Substring(cardno.Length - 4);
                    }
                    if (hsmmode == "3")
                    {

                        // Mode "3" follows mode "1" step for step, except that the reader is asked
                        // for EncryptionMode.TDES.
                        track = mag.magRead(com.pax.mposapi.DataModel.EncryptionMode.TDES, 3);
                        Logg.Debug("pax_getcardinfo:  INFO : " + "Track 1 len" + (track.track1 == null ? 0 : track.track1.Length));
                        if (track.track1 == null)
                        {
                            Logg.Info("pax_getcardinfo:  ERR  : " + "Track 1 is Empty");
                            return "0";			//0 means problem in reading card
                        }
                        // Get Byte data of track1 and convert it into clear track data
                        string track1_data = Encoding.ASCII.GetString(track.track1);
                        track1_data = track1_data.Substring(1);


                        Logg.Debug("pax_getcardinfo:  INFO : " + "Track 2 len" + (track.track2 == null ? 0 : track.track2.Length));
                        if (track.track2 == null)
                        {
                            Logg.Info("pax_getcardinfo:  ERR  : " + "Track 2 is Empty");
                            return "0";			//0 means problem in reading card
                        }
                        string[] tmpStr = System.BitConverter.ToString(track.track2).Split('-');
                        oddEvenParity = "";
                        foreach (string s in tmpStr)
                        {
                            string data1 = s;
                            oddEvenParity += data1;
                        }
                        if (track1_data.Length >= 45 && oddEvenParity.Length >= 21)
                        {
                            String[] tmp1 = track1_data.Split('^');
                            if (tmp1[0].Length >= 16 && tmp1[1].Length >= 25 && tmp1[2].Length >= 4)
                            {
                                name = tmp1[1].Substring(0, 25);
                                expdt = tmp1[2].Substring(0, 4);
                                cardno = tmp1[0];
                                track2data = oddEvenParity;

                            }

                        }
                        msk_pan = cardno.Substring(0, 6) + "X".PadLeft(cardno.Length - 10, 'X') + cardno.Substring(cardno.Length - 4);

                    }

                    // The PIN prompt runs for every swipe whatever the mode. The PAN bytes passed
                    // to the PIN pad come from the unmasked cardno.
                    ui.scrCls();
                    ui.scrShowText("%P1400%F1 ENTER PIN:%P0020");
                    //Get PIN block using Card PAN
                    baseSystem.beep();
                    // The timeout argument here is 30000, while the chip path passes 20000.
                    string pinblock_str_16 = System.BitConverter.ToString(ped.pedGetPinBlock(1, "4,6", Encoding.ASCII.GetBytes(cardno), 0
                    , 30000));
                    ui.scrCls();
                    // The PIN block bytes become dash-free hex in pvv. Bytes 0x1A 0x2B give
                    // "1A-2B" and then "1A2B".
                    string[] tmpStr1 = pinblock_str_16.Split('-');
                    pvv = "";
                    foreach (string s in tmpStr1)
                    {
                        string data1 = s;
                        pvv += data1;
                    }
                    mag.magClose();
                    // An empty pvv becomes a PedException so that the catch at the end of the
                    // method clears the screen, closes the reader and returns Error:-106.
                    if (pvv == "")
                    {
                        throw new com.pax.mposapi.PedException(-65841);
                    }

                    // The reply is built before the fields are cleared, so it keeps their values.
                    // Modes "0" and "2" send the full PAN, and modes "1" and "3" send msk_pan.
                    if (hsmmode == "0" || hsmmode == "2")
                    {
                        String responseMessage = "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data
                                                          + "|" + name + "|" + pvv + "|" + SerialNumber;
                        name = null;
                        pvv = null;
                        SerialNumber = null;
                        track2data = null;
                        expdt = null;
                        cardno = null;
                        return responseMessage;
                    }
                    if (hsmmode == "1" || hsmmode == "3")
                    {
                        String responseMessage = "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data
                                                         + "|" + name + "|" + pvv + "|" + SerialNumber;
                        name = null;
                        pvv = null;
                        SerialNumber = null;
                        track2data = null;
                        expdt = null;
                        msk_pan = null;
                        cardno = null;
                        return responseMessage;

                    }
                    // Reached only when hsmmode is outside "0" to "3".
                    return "0";
                }
                else
                {

                    // name1 takes the cardholder name from the EMV data and stands in the reply
                    // where the swipe path puts the name field.
                    EMVData emvData = null;
                    String name1 = "";


                    mag.magClose();//exernal call

                    // The chip is initialised a second time, after the magnetic reader is closed
                    // and before any EMV step.
                    icc.iccInit((byte)0);


                    com.pax.mposapi.EmvCallbackHandler callback = new Pax_emv();
                    // EMV processing needs cardType 2, which the polling loop sets when emvDetect
                    // returns true. With any other value the code goes straight to the pvv check
                    // below, where the still-empty pvv ends in Error:-106.
                    if (cardType == 2) //Contact card
                    {

                        PinpadService.Logg.Info("pax_getcardinfo:  INFO : Pax Emvpreproc starts");
                        // Preprocessing with the callback and txnType must come before emvProc,
                        // whose EMVData supplies the error text, PAN and cardholder name checked
                        // next.
                        emvPreProc(callback, txnType);
                        PinpadService.Logg.Info("pax_getcardinfo:  INFO : pax Emvpreproc ends");
                        emvData = emvProc();
                        string st_EmvErrMessage = emvData.getEmvErrorMessage();
                        // A "Card not supported" error text returns Error:-239. An empty PAN or
                        // cardholder name returns Error:-104.
                        if (st_EmvErrMessage != null && st_EmvErrMessage.Contains("Card not supported"))
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Error Reading card");
                            return "Error:-239";
                        }
                        pan = emvData.getPan();
                        if (pan == null || string.IsNullOrEmpty(pan))
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Pan is Empty");
                            return "Error:-104";
                        }
                        if (emvData.getCardHolderName() == null || string.IsNullOrEmpty(emvData.getCardHolderName()))
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "CardHolderName is Empty");
                            return "Error:-104";
                        }


                        // Tag 0x57 is read once for the reply according to the mode. "0" gives
                        // ASCII text, "1" and "3" give dash-free hex of the TDK or TDES read, and
                        // "2" gives Base64 of the ASCII text. An empty result returns Error:-104.
                        if (hsmmode == "0")
                        {
                            emvData.setEncryptedTrack2(System.Text.Encoding.ASCII.GetString(emv.getTLVData(0x57, EncryptionMode.NONE, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || string.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            track2data = emvData.getEncryptedTrack2();

                        }
                        if (hsmmode == "1")
                        {
                            emvData.setEncryptedTrack2(System.BitConverter.ToString(emv.getTLVData(0x57, EncryptionMode.TDK, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || string.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            // Replace removes BitConverter's dashes, so bytes 0x12 0xAB become
                            // "12AB".
                            track2data = emvData.getEncryptedTrack2().Replace("-", "");

                        }
                        if (hsmmode == "2")
                        {
                            emvData.setEncryptedTrack2(System.Text.Encoding.ASCII.GetString(emv.getTLVData(0x57, EncryptionMode.NONE, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || string.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            track2data = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(emvData.getEncryptedTrack2()));
                        }

                        if (hsmmode == "3")
                        {
                            emvData.setEncryptedTrack2(System.BitConverter.ToString(emv.getTLVData(0x57, EncryptionMode.TDES, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || string.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            track2data = emvData.getEncryptedTrack2().Replace("-", "");

                        }

                        string emvDiscretionaryData = emvData.getDiscretionaryData();

                        // 9F15 is set before cardAuth. The returned code is only logged and does
                        // not stop the flow.
                        emv.setTLVData(0x9f15, StringToByteArray("6012"));
                        int retCard = emv.cardAuth();
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO : " + "Card Auth i : " + retCard);

                        //DEBUG logs
                        byte[] b = emv.getTLVData(0x9f06, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                        // The AID from 9F06 and the version from 9F08 are kept as hex for the
                        // match below. b still holds the 9F08 bytes when it is copied into 9F09.
                        string cardAID = System.BitConverter.ToString(b, 0, b.Length).Replace("-", "");
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO : " + "Card AID : " + cardAID);
                        PinpadService.Logg.Info("pax_getcardinfo:  INFO : " + "Card AID Length : " + cardAID.Length);


                        b = emv.getTLVData(0x9f08, com.pax.mposapi.DataModel.EncryptionMode.NONE, 3).data;
                        string cardverno = System.BitConverter.ToString(b, 0, b.Length).Replace("-", "");
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO : " + "Card version number: " + cardverno);
                        PinpadService.Logg.Info("pax_getcardinfo:  INFO : " + "Card version number Length :" + cardverno.Length);

                        Boolean match1 = false;
                        name1 = emvData.getCardHolderName();
                        // Tag 0x57 is read again in the clear whatever the mode, so cardno is the
                        // unmasked PAN before '='. An empty read is only logged, and splitting an
                        // empty string leaves cardno "".
                        emvData.setEncryptedTrack2(System.Text.Encoding.ASCII.GetString(emv.getTLVData(0x57, EncryptionMode.NONE, TDK_IDX).data));
                        if (emvData.getEncryptedTrack2() == null || string.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Encrypted track2 is Empty");
                        }

                        string[] tmp2 = emvData.getEncryptedTrack2().Split('=');
                        cardno = tmp2[0];
                        // mAIDVersion holds entries like "AID~version" separated by '|'.
                        if (mAIDVersion != null && mAIDVersion.Length > 0)
                        {
                            // A match needs both the AID and the version to be equal ignoring
                            // case, so an entry "A1B2~0002" matches AID A1B2 with 9F08 0002. The
                            // card's own 9F08 bytes then become 9F09. With no match, 9F09 is set
                            // to 0064.
                            foreach (string aidversion in mAIDVersion.Split('|'))
                            {
                                string[] aid_version = aidversion.Split('~');
                                if ((aid_version[0].ToUpper() == cardAID.ToUpper()) && (aid_version[1].ToUpper() == cardverno.ToUpper()))
                                {
                                    match1 = true;
                                    Logg.Info("pax_getcardinfo:  INFO : AID and card version number matches with configured version. Read version from 9F08 and setting to 9F09");

                                    emv.setTLVData(0x9f09, b);
                                    break;
                                }
                            }
                        }

                        if (!match1)
                        {
                            Logg.Info("pax_getcardinfo:  INFO : AID and card version number not matched with configured version. Assign 0064 as default version to terminal");
                            Logg.Info("pax_getcardinfo:  INFO : AID and card version number not matched with configured version. Assign 0064 as default version to terminal");

                            emv.setTLVData(0x9f09, StringToByteArray("0064"));
                        }
                        //Log 9f09 data
                        byte[] tag_9F09 = emv.getTLVData(0x9F09, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                        // 9F09 is read back after the match or the default has been written, only
                        // for the log.
                        string terminalVersion = System.BitConverter.ToString(tag_9F09, 0, tag_9F09.Length).Replace("-", "");
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO :" + "Default version 9F09=" + terminalVersion);
                        PinpadService.Logg.Info("pax_getcardinfo:  INFO :" + "Default version 9F09 Length " + terminalVersion.Length);

                        //8E

                        byte[] tag_8E = emv.getTLVData(0x8E, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                        // The 8E value is kept as hex in cvmcode for the check further below.
                        string cvmcode = System.BitConverter.ToString(tag_8E, 0, tag_8E.Length).Replace("-", "");
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO  : 8E  : " + cvmcode);
                        PinpadService.Logg.Info("pax_getcardinfo:  INFO  : 8E  Length :" + cvmcode.Length);

                        //5F24

                        byte[] tag_5F24 = emv.getTLVData(0x5F24, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                        string cardexpdt = System.BitConverter.ToString(tag_5F24, 0, tag_5F24.Length).Replace("-", "");
                        // 5F24 holds the expiry as YYMMDD digits, so its first four hex characters
                        // give expdt as YYMM: bytes 25 12 31 give "251231" and "2512". An expired
                        // card is only flagged in expiredCard, and processing continues.
                        expdt = cardexpdt.Substring(0, 4);
                        if (isCardExpired(cardexpdt))
                        {
                            Logg.Info("pax_getcardinfo:  ERR  : Card is Expired.");
                            expiredCard = true;
                        }
                        //95

                        byte[] tag_95 = emv.getTLVData(0x95, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                        // The TVR from tag 95 is read here only for logging.
                        string tvr = System.BitConverter.ToString(tag_95, 0, tag_95.Length).Replace("-", "");
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO  :  95 (TVR) : " + tvr);
                        PinpadService.Logg.Info("pax_getcardinfo:  INFO  :  95 (TVR) Length :" + tvr.Length);


                        //For VISA Cards, when CVM fails for expired card or card has 'No CVM' support,
                        //Terminal sends 9F09 as 0095 by default, so change it to 0064.

                        try
                        {
                            // Characters 17 and 18 of the 8E hex are compared with "20". For
                            // "0000000000000000420310..." they read "20" and 9F09 is kept; any
                            // other pair, or an expired card, forces 0064. A shorter string makes
                            // Substring throw, which the ArgumentException handler logs before the
                            // flow goes on.
                            if (cvmcode != null)
                            {
                                if ((!cvmcode.Substring(17, 2).Equals("20")) || (expiredCard))
                                {
                                    PinpadService.Logg.Info("pax_getcardinfo:  INFO  : Setting 9f09 as 0064 for expired and purchase card");
                                    emv.setTLVData(0x9f09, StringToByteArray("0064"));
                                }
                                else
                                {
                                    PinpadService.Logg.Info("pax_getcardinfo:  INFO  : Neither purchase nor Expired card");
                                }
                            }
                        }
                        catch (PinpadNotConnected pnc)
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + pnc.Message);
                        }
                        catch (ArgumentException argex)
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + argex.Message);
                        }
                        catch (IOException ioex)
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + ioex.Message);
                        }
                        catch (SystemException sysex)
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + sysex.Message);
                        }
                        catch (Exception ex)
                        {
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + ex.Message);
                        }

                        // 9F02- debug log
                        string transactionAmount = null;
                        // 9F02 is read before and after startTrans and is only logged.
                        byte[] t = emv.getTLVData(0x9f02, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                        transactionAmount = System.BitConverter.ToString(t, 0, t.Length).Replace("-", "");
                        PinpadService.Logg.Debug("pax_ChangePin:  INFO :  9F02 before startTrans API : " + transactionAmount);
                        // amt must parse as an Int32. Otherwise Convert throws FormatException,
                        // which none of this method's handlers catch. Only the first two entries
                        // of the result are logged.
                        int[] outputStartTrans = emv.startTrans(Convert.ToInt32(amt), 0);
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO  :strattrans: " + outputStartTrans[0]);
                        PinpadService.Logg.Debug("pax_getcardinfo:  INFO  :strattrans: " + outputStartTrans[1]);

                        // 9F02 debug - log
                        byte[] t1 = emv.getTLVData(0x9f02, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                        transactionAmount = System.BitConverter.ToString(t1, 0, t1.Length).Replace("-", "");
                        PinpadService.Logg.Debug("pax_getcardinfo after starttrans:  INFO :  9F02 : " + transactionAmount);
                        PinpadService.Logg.Info("pax_getcardinfo after starttrans:  INFO :  9F02 Length : " + transactionAmount.Length);

                        ///ChipTD fetch
                        getCounter = "0060132201123212331"; //default ChipTD hard coded, skipping the preceding zeroes
                        // packetLength + DE2 + DE3 + DE4 + DE11 + DE12 + DE37 (~20 Chars)                                

                        emvData2 = getTLVDataValues();

                        // The emvData2 field, filled just above by getTLVDataValues, supplies the
                        // transaction type, usage control, terminal country, PAN sequence number
                        // and chip data used below.
                        String transactionType = emvData2.getTransactionType();
                        // Any exception from here to the PIN block, including a PedException from
                        // PIN entry, goes to the handlers below. They clear the screen, close the
                        // magnetic reader and return Error:-106.
                        try
                        {
                            // The usage-control check runs only for transaction types 01, 21, 33,
                            // 31 and 90. Other types go straight to chip data and PIN entry.
                            if (transactionType == "01" || transactionType == "21" || transactionType == "33" || transactionType == "31" || transactionType == "90")
                            {
                                byte[] issuerCountry = emv.getTLVData(0x5f28, com.pax.mposapi.DataModel.EncryptionMode.NONE, 0).data;
                                string issuerCountryCode = System.BitConverter.ToString(issuerCountry, 0, issuerCountry.Length).Replace("-", "");

                                PinpadService.Logg.Debug("pax_getcardinfo:  INFO  :  5F28-Country_code : " + issuerCountryCode);
                                PinpadService.Logg.Info("pax_getcardinfo:  INFO  :  5F28-Country_code Length " + issuerCountryCode.Length);

                                // hex2binary turns the first AUC byte, its first two hex
                                // characters, into a bit string whose characters are indexed
                                // below. A domestic card tests positions 6 and 0 and returns
                                // Error:-241 on failure, while any other issuer country tests 5
                                // and 1 and returns "0".
                                String b_aucHEX = hex2binary(emvData2.getApplicationUsageControl().Substring(0, 2));

                                Logg.Debug("pax_getcardinfo:  INFO  : AUC Value : " + emvData2.getApplicationUsageControl() + " Binary Value(byte 1)=" + b_aucHEX);
                                Logg.Info("pax_getcardinfo:  INFO  : AUC Value : " + emvData2.getApplicationUsageControl().Length + " Binary Value(byte 1)Length= " + b_aucHEX.Length);

                                if (issuerCountryCode == emvData2.getTerminalCountryCode())
                                {
                                    if (b_aucHEX[6] != '1' || b_aucHEX[0] != '1') //Checking bit 7 & bit 1
                                    {
                                        ui.scrCls();
                                        baseSystem.beep();
                                        ui.scrShowText("%P1010%F1 NOT ACCEPTED");
                                        PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Card Not Accepted ");
                                        return "Error:-241";
                                    }
                                }
                                else if (b_aucHEX[5] != '1' || b_aucHEX[1] != '1') //Checking bit 6 & bit 2
                                {
                                    ui.scrCls();
                                    ui.scrShowText("%P1010%F1 NOT ACCEPTED");
                                    PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Card Not Accepted ");
                                    return "0";
                                }
                            }
                            // The PAN sequence number and the framed chip data are taken before
                            // PIN entry and become the eleventh and ninth reply fields.
                            panSequenceNumber = emvData2.getApplicationPANsequencenumber();
                            GetChipdata = frameChipData(emvData2);

                            ui.scrCls();
                            baseSystem.beep();
                            ui.scrShowText("%P1400%F1ENTER PIN%P0020");

                            // The PIN pad gets the unmasked cardno from tag 57. Masking into
                            // msk_pan happens only afterwards, for modes "1" and "3".
                            string pinblock_str_16 = System.BitConverter.ToString(ped.pedGetPinBlock(1, "4,6", Encoding.ASCII.GetBytes(cardno), 0
                            , 20000));
                            ui.scrCls();
                            string[] tmpStr1 = pinblock_str_16.Split('-');
                            pvv = "";

                            foreach (string s in tmpStr1)
                            {
                                string data1 = s;
                                pvv += data1;
                            }

                            if (hsmmode == "1" || hsmmode == "3")
                            {
                                msk_pan = cardno.Substring(0, 6) + "X".PadLeft(cardno.Length - 10, 'X') + cardno.Substring(cardno.Length - 4);
                            }
                        }
                        catch (PinpadNotConnected pnc)
                        {
                            PinpadService.Logg.Info(pnc.Message);
                            ui.scrCls();
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "[" + pnc.Message + "]");
                            mag.magClose();
                            return "Error:-106";
                        }
                        catch (ArgumentException argex)
                        {
                            PinpadService.Logg.Info(argex.Message);
                            ui.scrCls();
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "[" + argex.Message + "]");
                            mag.magClose();
                            return "Error:-106";
                        }
                        catch (IOException ioex)
                        {
                            PinpadService.Logg.Info(ioex.Message);
                            ui.scrCls();
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "[" + ioex.Message + "]");
                            mag.magClose();
                            return "Error:-106";
                        }
                        catch (SystemException sysex)
                        {
                            PinpadService.Logg.Info(sysex.Message);
                            ui.scrCls();
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "[" + sysex.Message + "]");
                            mag.magClose();
                            return "Error:-106";
                        }
                        catch (Exception ex)
                        {
                            PinpadService.Logg.Info(ex.Message);
                            ui.scrCls();
                            PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "[" + ex.Message + "]");
                            mag.magClose();
                            return "Error:-106";
                        }
                        // End ChipTD Fetch
                    }

                    // pvv is still empty here when EMV processing was skipped, and that case
                    // becomes a PedException that returns Error:-106.
                    if (pvv == "")
                    {
                        throw new com.pax.mposapi.PedException(-65841);
                    }
                    // The chip reply adds the framed chip data, the fixed counter and the PAN
                    // sequence number to the eight swipe fields. The fields are cleared only after
                    // the string is built.
                    if (hsmmode == "0" || hsmmode == "2")
                    {
                        String responseMessage = "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data
                                                          + "|" + name1 + "|" + pvv + "|" + SerialNumber + "|" + GetChipdata + "|" + getCounter + "|" + panSequenceNumber;

                        panSequenceNumber = null;
                        getCounter = null;
                        GetChipdata = null;
                        SerialNumber = null;
                        pvv = null;
                        name1 = null;
                        track2data = null;
                        expdt = null;
                        cardno = null;
                        return responseMessage;

                    }

                    if (hsmmode == "1" || hsmmode == "3")
                    {
                        String responseMessage = "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data
                                                 + "|" + name1 + "|" + pvv + "|" + SerialNumber + "|" + GetChipdata + "|" + getCounter + "|" + panSequenceNumber;

                        panSequenceNumber = null;
                        getCounter = null;
                        GetChipdata = null;

                        SerialNumber = null;
                        pvv = null;
                        name1 = null;
                        track2data = null;
                        expdt = null;
                        msk_pan = null;
                        return responseMessage;

                    }
                    // Reached only when hsmmode is outside "0" to "3".
                    return "0"; //0 means problem in reading card
                }
            }

            catch (com.pax.mposapi.PedException pex)
            {
                // PIN-pad errors, including the empty-PIN cases thrown above, clear the screen,
                // close the magnetic reader and return Error:-106.
                ui.scrCls();
                PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "[" + pex.Message + "]");

                mag.magClose();
                return "Error:-106";			//Error:-106 means communication problem with Pinpad
            }
            catch (com.pax.mposapi.MagException mex)
            {
                Logg.Info("pax_getcardinfo:  " + "Ecode: [" + mex.exceptionCode + "]");
                Logg.Info("pax_getcardinfo:  " + "StTrc: [" + mex.StackTrace + "]");
                Logg.Info("pax_getcardinfo:  " + "Src  : [" + mex.Source + "]");
                PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "[" + mex.Message + "]");

                mag.magClose();
                // Exception code 0xE0005 gives Error:-104, matching the logged "Error reading
                // card". Any other magnetic-reader code gives Error:-103.
                if (mex.exceptionCode == 0xE0005)
                {
                    PinpadService.Logg.Info("pax_getcardinfo:  ERR  : " + "Error reading card");
                    return "Error:-104";
                }
                return "Error:-103";		//Error:-103 means Invalid swipe

            }


        }
    }
}
