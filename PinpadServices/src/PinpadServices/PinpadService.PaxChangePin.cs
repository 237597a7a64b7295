/*
 * Reads a payment card on a PAX pinpad and, depending on Pin_flag, collects PIN blocks for a PIN
 * change, returning the card details as one '|'-separated string. When Pin_flag is "1" the whole
 * job goes to getCardInfo. Otherwise the method configures the device, may load two keys and polls
 * the magnetic reader and chip slot for about a minute. It then takes either the stripe path,
 * which parses the tracks according to hsmmode, or the chip path, which runs EMV processing,
 * adjusts tags and checks application usage, before the PIN prompts. Card data is written into
 * class members such as cardno, name, expdt, track2data, msk_pan, pan, cardType, expiredCard and
 * emvData2, so other members of the partial class can read it afterwards. Failures come back as
 * "Error:-NNN" strings or as "0", not as exceptions, except those the final handlers do not catch.
 */
#region include

using System;
using System.IO;
using System.Threading;
using System.Text;

using com.pax.mposapi;
using com.pax.mposapi.DataModel;

#endregion

namespace PinpadServices
{
    public partial class PinpadService : IPinpadService
    {
        /// <summary>
        /// hsmmode picks the track format ("0" and "2" clear, "1" BCD, "3" encrypted). PPK and DPK
        /// are key data, or "#" to skip loading. Pin_flag "0" asks for no PIN, "1" delegates to
        /// getCardInfo, "2" asks for new and confirm PINs, and "3" asks for old, new and confirm
        /// PINs. amnt must parse as an Int32 on the chip path. txntype goes to emvPreProc, and
        /// emode chooses the card prompt.
        /// </summary>
        public string pax_ChangePin(string hsmmode, string PPK, string DPK, string Pin_flag, string amnt, string txntype, string emode)

        {
            Logg.Info("pax_ChangePin:  INFO : Entered");
            string rs = "";
            string sn = null;
            string panseqno = "";
            string chipdata = "";
            string emvcode = "";
            string resp = "";
            string swipedata = "";
            bool isMag = false;
            String amnt1 = amnt;
            uint d1,d2,d3,d4,d5,d6,d7;
            long timeval1 = 20000;
            string new_pin, conf_pin, old_pin;
            DateTime date = DateTime.Now;
            Int64 ml = Convert.ToInt64( date.Millisecond);
            new_pin = "";
            conf_pin = "";
            old_pin = "";
            try
            {
                // Every branch below except the final else needs Pin_flag other than "1". With "1"
                // only getCardInfo runs, and no device setup or card polling happens here.
                if (Pin_flag != "1")
                {
                    config_Pax();
                    baseSystem.beep();
                    // The serial number is kept in sn and becomes a field of every successful
                    // reply below.
                    sn = baseSystem.readSN();
                    ui.scrCls();
                    // Only the first byte of this terminal info is looked at, to decide whether a
                    // prompt is drawn.
                    byte[] tp1 = baseSystem.getTermInfo();

                    // "#" means skip the load. PPK is loaded with type "3" before DPK with type
                    // "2". A result of "0" from either call is returned at once, before any card
                    // is read, so a failed PPK load means DPK is never loaded.
                    if (PPK != "#")
                    {
                        rs = pax_load_key("3", PPK);
                        if (rs == "0")
                            return rs;
                    }
                    if (DPK != "#")
                    {
                        rs = pax_load_key("2", DPK);
                        if (rs == "0")
                            return rs;
                    }
                    // The first terminal-info byte is compared with the character '#'. Only then
                    // is a prompt drawn, and only for the emode values listed. Any other emode
                    // shows nothing, but both readers are polled the same way regardless of what
                    // was drawn.
                    if (tp1[0] == '#')//kp5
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
                    // The magnetic reader stays open through polling. It is closed on timeout,
                    // after the stripe path, before chip processing and in the final exception
                    // handlers.
                    mag.magOpen();
                    mag.magReset();

                    //Time Account
                    date = DateTime.Now;
                    // These are the start time's millisecond (d1), second (d4), hour (hr) and
                    // minute (d3), each taken from its own DateTime.Now reading and combined into
                    // d5 below.
                    d1 = Convert.ToUInt32(date.Millisecond);
                    date = DateTime.Now;
                    d4 = Convert.ToUInt32(date.Second);
                    date = DateTime.Now;
                    UInt32 hr = Convert.ToUInt32(date.Hour); date = DateTime.Now;
                    d3 = Convert.ToUInt32(date.Minute);
                    // d5 is the deadline as milliseconds since midnight, 60 seconds past the
                    // start. At 10:15:30.250 it is 36,930,250 + 60,000 = 36,990,250. A wait that
                    // crosses midnight adds a day to d2, so the minute still ends it.
                    d5 = (hr * 3600 * 1000) + (d3 * 60 * 1000) + d4 * 1000 + d1 + 60000;
                    // The stripe is checked before the chip slot on each pass, so if both are
                    // ready the swipe wins. The loop ends with break once a card is seen, or
                    // returns on timeout or on a chip initialisation failure.
                    while (true)
                    {
                        if (mag.magSwiped())
                        {
                            isMag = true;
                            break;
                        }
                        else if (icc.iccDetect(0))
                        {
                            // emvDetect runs before the chip is initialised. Its result only
                            // decides cardType below, and a detected chip ends the polling loop
                            // whether or not an application was found.
                            bool foundApp = emvDetect();
                            try
                            {
                                // All five handlers below do the same thing: log, clear the screen
                                // and return "Error:-104". So any exception from iccInit ends the
                                // method with that code, and the handler order does not change the
                                // result.
                                icc.iccInit(0);
                            }
                            catch (System.Data.ReadOnlyException ex)
                            {
                                Logg.Info("pax_ChangePin:  ERR : Error Reading Chip Data : " + ex);
                                ui.scrCls();
                                return "Error:-104";
                            }
                            catch (ArgumentException ex)
                            {
                                Logg.Info("pax_ChangePin:  ERR : Error Reading Chip Data : " + ex);
                                ui.scrCls();
                                return "Error:-104";
                            }
                            catch (TimeoutException ex)
                            {
                                Logg.Info("pax_ChangePin:  ERR : Error Reading Chip Data : " + ex);
                                ui.scrCls();
                                return "Error:-104";
                            }
                            catch (System.SystemException ex)
                            {
                                Logg.Info("pax_ChangePin:  ERR : Error Reading Chip Data : " + ex);
                                ui.scrCls();
                                return "Error:-104";
                            }
                            catch (Exception ex)
                            {
                                Logg.Info("pax_ChangePin:  ERR : Error Reading Chip Data : " + ex);
                                ui.scrCls();
                                return "Error:-104";
                            }
                            if (foundApp)
                            {
                                // cardType is set only when emvDetect found an application;
                                // otherwise it keeps whatever value the member already held.
                                cardType = 2;
                            }
                            break;
                        }
                        // The deadline is checked only after each one-second sleep, so a timeout
                        // can be noticed up to about a second late. With d5 = 36,990,250, a check
                        // at 10:16:30.300 gives d2 = 36,990,300, which is at least d5, so the wait
                        // ends.
                        Thread.Sleep(1000);//  gap to repeat action
                        date = DateTime.Now;
                        d1 = Convert.ToUInt32(date.Millisecond);
                        date = DateTime.Now;
                        d4 = Convert.ToUInt32(date.Second);
                        date = DateTime.Now;
                        UInt32 hr1 = Convert.ToUInt32(date.Hour); date = DateTime.Now;
                        d3 = Convert.ToUInt32(date.Minute);
                        // d2 is the current time as milliseconds since midnight, built the same
                        // way as d5 but without the extra minute, so the two can be compared
                        // directly.
                        d2 = (hr1 * 3600 * 1000) + (d3 * 60 * 1000) + d4 * 1000 + d1;
                        if (d2 < d5 - 60000)
                            d2 += 24 * 3600 * 1000;
                        // On timeout no card was presented: the reader is closed and -106 is
                        // returned, as for a PIN timeout.
                        if (d2 >= d5)
                        {
                            // The "Timed Out" text is left on screen when the method returns.
                            ui.scrShowText("%P1400%F1Timed Out%P1410");
                            mag.magClose();
                            return "Error:-106";
                        }
                    }
                    ui.scrCls();
                    if (isMag)
                    {
                        // Modes "0" and "2" share one clear read and one parse, and differ only in
                        // how track2data is stored at the end.
                        if (hsmmode == "0" || hsmmode == "2")//clear track
                        {
                            track_clr = mag.magRead(EncryptionMode.Clear, 3);

                            Logg.Debug("pax_ChangePin:  INFO : Track 1 len" + (track_clr.track1 == null ? 0 : track_clr.track1.Length));
                            // A missing track 1 ends the stripe path with "0" before track 2 is
                            // looked at, so a card with only track 2 is refused here.
                            if (track_clr.track1 == null)
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Track 1 is Empty");
                                return "0";
                            }
                            rs = System.Text.Encoding.ASCII.GetString(track_clr.track1);
                            // The first character of track 1 is dropped before the text is split
                            // on '^' into PAN, name and expiry-onward fields.
                            rs = rs.Substring(1);

                            Logg.Debug("pax_ChangePin:  INFO : Track 2 len" + (track_clr.track2 == null ? 0 : track_clr.track2.Length));
                            if (track_clr.track2 == null)
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Track 2 is Empty");
                                return "0";
                            }
                            // The hex round trip turns the track 2 bytes into ASCII text. For
                            // example, bytes 0x34 0x35 become "3435", are parsed back to 0x34 0x35
                            // and decode to "45".
                            resp = BitConverter.ToString(track_clr.track2).Replace("-", "");
                            int len = resp.Length;
                            byte[] hm = new byte[len / 2];
                            for (int i1 = 0; i1 < len; i1 += 2)
                            {
                                hm[i1 / 2] = Convert.ToByte(resp.Substring(i1, 2), 16);
                            }
                            resp = Encoding.ASCII.GetString(hm);
                            // If these minimum lengths, or the field checks below, are not met,
                            // name, expdt, cardno and track2data are not written and keep their
                            // previous values, and no error is returned.
                            if (rs.Length >= 45 && resp.Length >= 21)
                            {
                                string[] Iso4Fields = rs.Split('^');
                                string[] Iso2Fields = resp.Split('=');
                                // Iso4Fields[1] and [2] are indexed, so track 1 must hold at least
                                // two '^' separators. The name is the first 25 characters of field
                                // 1, padding included. expdt is the first four characters after
                                // the second '^'. On this path cardno is the part of track 2
                                // before '='.
                                if (Iso4Fields[0].Length >= 16 && Iso4Fields[1].Length >= 25 && Iso4Fields[2].Length >= 4)
                                {
                                    if (Iso2Fields[0].Length >= 16 && Iso2Fields[1].Length >= 4)
                                    {
                                        name = Iso4Fields[1].Substring(0, 25);
                                        expdt = Iso4Fields[2].Substring(0, 4);
                                        cardno = Iso2Fields[0];
                                        if (hsmmode == "0")
                                        {
                                            track2data = resp;
                                        }
                                        else if (hsmmode == "2")
                                        {
                                            // Mode "2" sends track 2 as Base64 of its UTF-8 bytes.
                                            // For example, "45" becomes "NDU=".
                                            track2data = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(resp));
                                        }
                                    }
                                }

                            }
                        }
                        // In BCD mode track 2 is kept as the hex text of the raw bytes and is not
                        // decoded to ASCII. cardno comes from track 1's first field instead, and
                        // track2data is that hex text.
                        if (hsmmode == "1")//bcd track
                        {
                            track_bcd = mag.magRead(EncryptionMode.BCD, 3);
                            Logg.Debug("pax_ChangePin:  INFO : Track 1 len" + (track_bcd.track1 == null ? 0 : track_bcd.track1.Length));
                            if (track_bcd.track1 == null)
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Track 1 is Empty");
                                return "0";
                            }
                            rs = System.Text.Encoding.ASCII.GetString(track_bcd.track1);
                            rs = rs.Substring(1);
                            Logg.Debug("pax_ChangePin:  INFO : Track 2 len" + (track_bcd.track2 == null ? 0 : track_bcd.track2.Length));
                            if (track_bcd.track2 == null)
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Track 2 is Empty");
                                return "0";
                            }
                            resp = BitConverter.ToString(track_bcd.track2).Replace("-", "");
                            if (rs.Length >= 45 && resp.Length >= 21)
                            {
                                string[] Iso4Fields = rs.Split('^');
                                if (Iso4Fields[0].Length >= 16 && Iso4Fields[1].Length >= 25 && Iso4Fields[2].Length >= 4)
                                {
                                    name = Iso4Fields[1].Substring(0, 25);
                                    expdt = Iso4Fields[2].Substring(0, 4);
                                    cardno = Iso4Fields[0];
                                    track2data = resp;
                                }
                            }
                            // The masked PAN keeps the first six and last four digits and fills
                            // the middle with X. For "4111111111111111" the middle width is 16 -
                            // 10 = 6, giving "411111XXXXXX1111". This runs even when the field
                            // checks above failed, using whatever cardno already held.
                            msk_pan = cardno.Substring(0, 6) + "X".PadLeft(cardno.Length - 10, 'X') + cardno.Substring(cardno.Length - 4);
                        }

                        // Encrypted mode parses exactly like BCD mode but reads with
                        // EncryptionMode.Encrypted, so track2data is the hex text of the encrypted
                        // track 2 bytes.
                        if (hsmmode == "3")//encrypted track
                        {
                            track = mag.magRead(EncryptionMode.Encrypted, 3);
                            Logg.Debug("pax_ChangePin:  INFO : Track 1 len" + (track.track1 == null ? 0 : track.track1.Length));
                            if (track.track1 == null)
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Track 1 is Empty");
                                return "0";
                            }
                            rs = System.Text.Encoding.ASCII.GetString(track.track1);
                            rs = rs.Substring(1);
                            Logg.Debug("pax_ChangePin:  INFO : Track 2 len" + (track.track2 == null ? 0 : track.track2.Length));
                            if (track.track2 == null)
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Track 2 is Empty");
                                return "0";
                            }
                            resp = BitConverter.ToString(track.track2).Replace("-", "");
                            if (rs.Length >= 45 && resp.Length >= 21)
                            {
                                string[] Iso4Fields = rs.Split('^');
                                if (Iso4Fields[0].Length >= 16 && Iso4Fields[1].Length >= 25 && Iso4Fields[2].Length >= 4)
                                {
                                    name = Iso4Fields[1].Substring(0, 25);
                                    expdt = Iso4Fields[2].Substring(0, 4);
                                    cardno = Iso4Fields[0];
                                    track2data = resp;
                                }
                            }
                            msk_pan = cardno.Substring(0, 6) + "X".PadLeft(cardno.Length - 10, 'X') + cardno.Substring(cardno.Length - 4);
                        }

                        // PIN entry on the stripe path comes after the tracks are parsed. It uses
                        // cardno as the PAN for every block, so all blocks here are built from the
                        // same card number.
                        if (Pin_flag == "2" || Pin_flag == "3")
                        {
                            if (Pin_flag == "3")
                            {
                                ui.scrCls();
                                ui.scrShowText("%P1400%F1ENTER OLD PIN%P0020");
                                // The old PIN prompt waits 20000 ms; the new and confirm prompts
                                // wait 30000 ms. Each block is turned into plain hex text with the
                                // dashes removed.
                                byte[] pinchange = ped.pedGetPinBlock((byte)(1), "4,6", System.Text.Encoding.ASCII.GetBytes(cardno), (byte)0, 20000);
                                ui.scrCls();
                                old_pin = BitConverter.ToString(pinchange);
                                old_pin = old_pin.Replace("-", "");
                            }
                            ui.scrCls();
                            ui.scrShowText("%P1200%F1ENTER %P1410NEW PIN%P0020");
                            byte[] pinchange1 = ped.pedGetPinBlock((byte)(1), "4,6", System.Text.Encoding.ASCII.GetBytes(cardno), (byte)0, 30000);
                            ui.scrCls();
                            new_pin = BitConverter.ToString(pinchange1);
                            new_pin = new_pin.Replace("-", "");
                            // The old and new PINs are compared as hex block text, not as digits.
                            // Equal blocks return "Error:-107" before the confirm prompt appears.
                            if ((Pin_flag == "3") && (new_pin == old_pin))
                            {
                                return "Error:-107";
                            }
                            ui.scrCls();

                            ui.scrShowText("%P1400%F1ENTER %P1410CONFIRM PIN%P0020");
                            byte[] pinchange2 = ped.pedGetPinBlock((byte)(1), "4,6", System.Text.Encoding.ASCII.GetBytes(cardno), (byte)0, 30000);
                            ui.scrCls();
                            conf_pin = BitConverter.ToString(pinchange2);
                            conf_pin = conf_pin.Replace("-", "");
                            // A confirm block that differs from the new block returns
                            // "Error:-108"; past this point conf_pin equals new_pin.
                            if (new_pin != conf_pin)
                            {
                                return "Error:-108";
                            }
                        }
                        // The reader is closed only when the stripe path, including any PIN entry,
                        // finishes without returning.
                        mag.magClose();
                    }
                    // The chip path runs whenever polling ended on the chip slot. cardType may or
                    // may not have been set to 2 there.
                    if (isMag == false)
                    {
                        EMVData emvData = null;
                        mag.magClose();
                        // This second iccInit sits outside the earlier try, so a failure here is
                        // not turned into -104. It reaches the final handlers or leaves the
                        // method.
                        icc.iccInit(0);
                        EmvCallbackHandler handler = new Pax_emv();
                        Logg.Info("pax_ChangePin:  INFO : Pax Emvpreproc starts");
                        // emvPreProc, with the Pax_emv callback handler and txntype, runs before
                        // emvProc. The EMVData that emvProc returns supplies the error message,
                        // PAN and cardholder name checked next.
                        emvPreProc(handler, txntype);
                        Logg.Info("pax_ChangePin:  INFO : pax Emvpreproc ends");
                        emvData = emvProc();

                        String emvErrorMessage = emvData.getEmvErrorMessage();
                        // Only an error message containing "Card not supported" stops processing,
                        // with "Error:-239"; any other message lets processing continue.
                        if (emvErrorMessage != null && emvErrorMessage.Contains("Card not supported"))
                        {
                            Logg.Info("pax_ChangePin:  ERR  : Error Reading card");
                            return "Error:-239";
                        }
                        pan = emvData.getPan();
                        // The PAN is stored in the pan member. An empty PAN or an empty cardholder
                        // name each return "0".
                        if (pan == null || String.IsNullOrEmpty(pan))
                        {
                            Logg.Info("pax_ChangePin:  ERR  : Pan is Empty");
                            return "0";
                        }
                        if (emvData.getCardHolderName() == null || String.IsNullOrEmpty(emvData.getCardHolderName()))
                        {
                            Logg.Info("pax_ChangePin:  ERR  : CardHolderName is Empty");
                            return "0";
                        }
                        // Tag 57 is read once per hsmmode. Mode "0" keeps the clear bytes as ASCII
                        // text, "1" the BCD hex, "2" the clear text in Base64 and "3" the
                        // encrypted hex. An empty result returns "Error:-104", and an hsmmode
                        // outside "0"–"3" leaves track2data unchanged.
                        if (hsmmode == "0")
                        {
                            emvData.setEncryptedTrack2(System.Text.Encoding.ASCII.GetString(emv.getTLVData(0x57, EncryptionMode.Clear, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || String.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            track2data = emvData.getEncryptedTrack2();
                        }

                        if (hsmmode == "1")
                        {
                            // BitConverter joins bytes with dashes, for example "12-34", which
                            // become "1234" once stripped.
                            emvData.setEncryptedTrack2(BitConverter.ToString(emv.getTLVData(0x57, EncryptionMode.BCD, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || String.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            track2data = (emvData.getEncryptedTrack2()).Replace("-", ""); ;
                        }
                        if (hsmmode == "2")
                        {
                            emvData.setEncryptedTrack2(System.Text.Encoding.ASCII.GetString(emv.getTLVData(0x57, EncryptionMode.Clear, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || String.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            track2data = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(emvData.getEncryptedTrack2()));
                        }
                        if (hsmmode == "3")
                        {
                            emvData.setEncryptedTrack2(BitConverter.ToString(emv.getTLVData(0x57, EncryptionMode.Encrypted, TDK_IDX).data));
                            if (emvData.getEncryptedTrack2() == null || String.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                            {
                                Logg.Info("pax_ChangePin:  ERR  : Encrypted track2 is Empty");
                                return "Error:-104";
                            }
                            track2data = (emvData.getEncryptedTrack2()).Replace("-", ""); ;
                        }
                        // 9F15 is set before cardAuth so authentication sees it.
                        emv.setTLVData(0x9F15, StringToByteArray("6012"));
                        // The cardAuth result is only logged; a non-zero value does not stop the
                        // method.
                        int ret = emv.cardAuth();
                        Logg.Debug("pax_ChangePin:  INFO : Card Auth i : " + ret);

                        // 9F06 (the AID) and 9F08 (the card's application version) are hex strings
                        // used for the match below.
                        byte[] tag_9F06 = emv.getTLVData(0x9F06, EncryptionMode.Clear, 0).data;
                        String cardAID = BitConverter.ToString(tag_9F06, 0, tag_9F06.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin:  INFO : Card AID : " + cardAID);
                        Logg.Info("pax_ChangePin:  INFO : Card AID Length : " + cardAID.Length);
                        byte[] tag_9F08 = emv.getTLVData(0x9F08, EncryptionMode.Clear, 3).data;
                        String cardverno = BitConverter.ToString(tag_9F08, 0, tag_9F08.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin:  INFO : Card version number: " + cardverno);
                        Logg.Info("pax_ChangePin:  INFO : Card version number Length : " + cardverno.Length);


                        
                        // version_flag records whether a configured AID and version pair matched.
                        // If none did, 9F09 falls back to "0064".
                        bool version_flag = false;

                        // On the chip path the name comes from the EMV cardholder name, not from
                        // track data.
                        name = emvData.getCardHolderName();
                        
                        // Tag 57 is read again in clear form whatever hsmmode is. This overwrites
                        // the EMVData track 2 but not track2data, and cardno becomes the text
                        // before '='. So on the chip path cardno is always taken from this clear
                        // read.
                        emvData.setEncryptedTrack2(System.Text.Encoding.ASCII.GetString(emv.getTLVData(0x57, EncryptionMode.Clear, TDK_IDX).data));
                        if (emvData.getEncryptedTrack2() == null || String.IsNullOrEmpty(emvData.getEncryptedTrack2()))
                        {
                            Logg.Info("pax_ChangePin:  ERR  : Encrypted track2 is Empty");
                            // An empty clear track 2 here returns "0", unlike the "Error:-104"
                            // from the per-mode reads above.
                            return "0";
                        }
                        string[] Iso2Fields = emvData.getEncryptedTrack2().Split('=');
                        cardno = Iso2Fields[0];

                        // mAIDVersion holds entries of the form AID~version separated by '|'. An
                        // entry without '~' throws IndexOutOfRange here.
                        if (mAIDVersion != null && mAIDVersion.Length > 0)
                        {
                            foreach (string s1 in mAIDVersion.Split('|'))
                            {
                                string[] arrparams1 = s1.Split('~');
                                // Both sides are upper-cased, so the match ignores case. With
                                // mAIDVersion "AAAA~0001|BBBB~0002", a card whose AID hex is
                                // "bbbb" and whose 9F08 hex is "0002" matches the second entry.
                                // The card's own 9F08 bytes are then copied into 9F09, and the
                                // search stops at that first match.
                                if (arrparams1[0].ToUpper() == cardAID.ToUpper() && arrparams1[1].ToUpper() == cardverno.ToUpper())
                                {
                                    version_flag = true;

                                    Logg.Info("pax_ChangePin:  INFO : AID and card version number matches with configured version. Read version from 9F08 and setting to 9F09");
                                    emv.setTLVData(0x9F09, tag_9F08);
                                    break;
                                }
                            }
                        }
                        if (version_flag == false)
                        {
                            Logg.Info("pax_ChangePin:  INFO : AID and card version number not matched with configured version. Assign 0064 as default version to terminal");
                            // With no match, 9F09 is set from StringToByteArray("0064").
                            emv.setTLVData(0x9F09, StringToByteArray("0064"));
                        }
                        // 9F09 is read back only to log the value now in place.
                        byte[] tag_9F09 = emv.getTLVData(0x9F09, EncryptionMode.Clear, 0).data;

                        String terminalVersion = BitConverter.ToString(tag_9F09, 0, tag_9F09.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin:  INFO :Default version 9F09=" + terminalVersion);
                        Logg.Info("pax_ChangePin:  INFO :Default version 9F09 Length =" + terminalVersion.Length);

                        byte[] tag_8E = emv.getTLVData(0x8E, EncryptionMode.Clear, 0).data;
                        string cvmcode = BitConverter.ToString(tag_8E, 0, tag_8E.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin:  INFO  : 8E  : " + cvmcode);
                        Logg.Info("pax_ChangePin:  INFO  : 8E  Length : " + cvmcode.Length);

                        byte[] tag_5F24 = emv.getTLVData(0x5F24, EncryptionMode.Clear, 0).data;
                        string cardexpdt = BitConverter.ToString(tag_5F24, 0, tag_5F24.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin:  INFO  :  Expiry_Date  : " + cardexpdt);
                        Logg.Info("pax_ChangePin:  INFO  :  Expiry_Date Length : " + cardexpdt.Length);
                        // 5F24 holds the expiry as YYMMDD, so its hex text has six characters and
                        // the first four are YYMM. Bytes 0x27 0x12 0x31 give "271231" and expdt
                        // "2712", replacing any expiry read earlier.
                        expdt = cardexpdt.Substring(0, 4);
                        // An expired card is not refused here; expiredCard is only set to true,
                        // and it forces 9F09 to "0064" below.
                        if (isCardExpired(cardexpdt))
                        {
                            Logg.Info("pax_ChangePin:  ERR  : Card is Expired.");
                            expiredCard = true;
                        }
                        // The TVR is read only for logging and does not affect the flow.
                        byte[] tag_95 = emv.getTLVData(0x95, EncryptionMode.Clear, 0).data;
                        string tvr = BitConverter.ToString(tag_95, 0, tag_95.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin:  INFO  :  95 (TVR) : " + tvr);
                        Logg.Info("pax_ChangePin:  INFO  :  95 (TVR) Length : " + tvr.Length);

                        try
                        {
                            if (cvmcode != null)
                            {
                                // Hex characters 17 and 18 of the 8E text are compared with "20".
                                // Only when they match and the card is not expired does 9F09 keep
                                // its value; otherwise it becomes "0064". A list shorter than 19
                                // hex characters throws ArgumentOutOfRangeException, which the
                                // ArgumentException handler logs, leaving 9F09 as set earlier.
                                if (cvmcode.Substring(17, 2).Equals("20") && !expiredCard)
                                {
                                    Logg.Info("pax_ChangePin:  INFO  : Neither purchase nor Expired card");
                                }
                                else
                                {
                                    Logg.Info("pax_ChangePin:  INFO  : Setting 9f09 as 0064 for expired and purchase card");
                                    emv.setTLVData(0x9F09, StringToByteArray("0064"));
                                }
                            }
                        }
                        catch (PinpadNotConnected ex)
                        {
                            Logg.Info("pax_ChangePin:  ERR  : " + ex.Message);
                        }
                        catch (ArgumentException ex)
                        {
                            Logg.Info("pax_ChangePin:  ERR  : " + ex.Message);
                        }
                        catch (IOException ex)
                        {
                            Logg.Info("pax_ChangePin:  ERR  : " + ex.Message);
                        }
                        catch (System.SystemException ex)
                        {
                            Logg.Info("pax_ChangePin:  ERR  : " + ex.Message);
                        }
                        catch (Exception ex)
                        {
                            Logg.Info("pax_ChangePin:  ERR  : " + ex.Message);
                        }
                        Logg.Info("Updating 9F02 tag");
                        byte[] tag_9F02 = emv.getTLVData(0x9F02, EncryptionMode.Clear, 0).data;
                        string amountBefore = BitConverter.ToString(tag_9F02, 0, tag_9F02.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin:  INFO :  9F02 before startTrans API : " + amountBefore);
                        // 9F02 (amount authorised) is logged before and after
                        // startTrans to show the amount the call set. A non-numeric amnt throws
                        // FormatException, which the outer handlers do not catch.
                        int[] startTrans = emv.startTrans(Convert.ToInt32(amnt1), 0);
                        Logg.Debug("pax_ChangePin:  INFO  :strattrans: " + startTrans[0]);
                        Logg.Debug("pax_ChangePin:  INFO  :strattrans: " + startTrans[1]);
                      
                         byte[] tag_9F02_after = emv.getTLVData(0x9F02, EncryptionMode.Clear, 0).data;
                        string amountAfter = BitConverter.ToString(tag_9F02_after, 0, tag_9F02_after.Length).Replace("-", "");
                        Logg.Debug("pax_ChangePin after starttrans:  INFO :  9F02 : " + amountAfter);
                        // emvcode is a fixed string returned unchanged as a field of every
                        // chip-path reply.
                        emvcode = "0060132201123212331";
                       
                        // getTLVDataValues fills emvData2. That member supplies the transaction
                        // type, AUC, terminal country code, PAN sequence number and the input to
                        // frameChipData below.
                        emvData2 = getTLVDataValues();
                        try
                        {
                            // Only these five transaction types go through the usage-control
                            // check; any other type skips straight to the PAN sequence number and
                            // chip data.
                            if ((emvData2.getTransactionType() == "01") || (emvData2.getTransactionType() == "21") || (emvData2.getTransactionType() == "33") || (emvData2.getTransactionType() == "31") || (emvData2.getTransactionType() == "90"))
                            {
                                byte[] tag_5F28 = emv.getTLVData(0x5F28, EncryptionMode.Clear, 0).data;
                                string issuerCountryCode = BitConverter.ToString(tag_5F28, 0, tag_5F28.Length).Replace("-", "");
                                Logg.Debug("pax_ChangePin:  INFO  :  5F28-Country_code : " + issuerCountryCode);
                                Logg.Info("pax_ChangePin:  INFO  :  5F28-Country_code Length : " + issuerCountryCode.Length);

                                // Only the first AUC byte, its first two hex characters, is turned
                                // into a binary-digit string, and the code below indexes
                                // characters 0, 1 and 6 of that string.
                                String AUC1 = hex2binary(emvData2.getApplicationUsageControl().Substring(0, 2));
                                Logg.Debug("pax_ChangePin:  INFO  : AUC Value : " + emvData2.getApplicationUsageControl() + " Binary Value(byte 1)=" + AUC1);
                                Logg.Info("pax_ChangePin:  INFO  : AUC Value Length : " + emvData2.getApplicationUsageControl().Length + " Binary Value(byte 1)=" + AUC1.Length);

                                // For a domestic card (issuer country equal to terminal country),
                                // characters 6 and 0 must both be '1'; for a foreign card,
                                // characters 6 and 1. With "10101011", characters 0 and 6 are '1',
                                // so a domestic card passes, but character 1 is '0', so a foreign
                                // card is refused.
                                if (issuerCountryCode == emvData2.getTerminalCountryCode())
                                {
                                    if (AUC1[6] == '1' && AUC1[0] == '1') { }
                                    else
                                    {
                                        ui.scrCls();
                                        ui.scrShowText("%P1010%F1 NOT ACCEPTED");
                                        Logg.Info("pax_ChangePin:  ERR  : Card Not Accepted ");
                                        // A refused card returns "0" with "NOT ACCEPTED" left on
                                        // screen, before any PIN prompt.
                                        return "0";
                                    }
                                }
                                else
                                {
                                    if (AUC1[6] == '1' && AUC1[1] == '1')
                                    { }
                                    else
                                    {
                                        ui.scrCls();
                                        ui.scrShowText("%P1010%F1 NOT ACCEPTED");
                                        Logg.Info("pax_ChangePin:  ERR  : Card Not Accepted ");
                                        return "0";
                                    }
                                }
                            }
                            // panseqno and chipdata are the last two chip-only reply fields. For
                            // modes "1" and "3", msk_pan is built from the cardno taken from the
                            // clear tag 57 read.
                            panseqno = emvData2.getApplicationPANsequencenumber();
                            chipdata = frameChipData(emvData2);
                            // A failure anywhere in this try gives -106, as on the card read.
                            if ((hsmmode == "1") || (hsmmode == "3"))
                                msk_pan = (cardno.Substring(0, 6) + "X".PadLeft(cardno.Length - 10, 'X')) + cardno.Substring(cardno.Length - 4);
                        }
                        catch (ArgumentException ex)
                        {
                            Logg.Info(ex.Message);
                            return "Error:-106";
                        }
                        catch (IOException ex)
                        {
                            Logg.Info(ex.Message);
                            return "Error:-106";
                        }
                        catch (System.SystemException ex)
                        {
                            Logg.Info(ex.Message);
                            return "Error:-106";
                        }
                        catch (Exception ex)
                        {
                            Logg.Info(ex.Message);
                            return "Error:-106";
                        }

                        // Chip-path PIN entry follows the stripe path's rules, timeouts and error
                        // codes. It adds a beep before each prompt and shows "PIN MISMATCH" before
                        // returning -108.
                        if (Pin_flag == "2" || Pin_flag == "3")
                        {
                            if (Pin_flag == "3")
                            {
                                ui.scrCls();
                                baseSystem.beep();
                                ui.scrShowText("%P1400%F1ENTER OLD PIN%P0020");
                                byte[] pinchange = ped.pedGetPinBlock((byte)(1), "4,6", System.Text.Encoding.ASCII.GetBytes(cardno), (byte)0, 20000);
                                ui.scrCls();
                                old_pin = BitConverter.ToString(pinchange);
                                old_pin = old_pin.Replace("-", "");
                                
                            }
                            ui.scrCls();
                            baseSystem.beep();
                            ui.scrShowText("%P1200%F1ENTER %P1410NEW PIN%P0020");
                            byte[] pinchange1 = ped.pedGetPinBlock((byte)(1), "4,6", System.Text.Encoding.ASCII.GetBytes(cardno), (byte)0, 30000);
                            ui.scrCls();
                            new_pin = BitConverter.ToString(pinchange1);
                            new_pin = new_pin.Replace("-", "");
                            if((Pin_flag == "3") && (new_pin == old_pin))
                            {
                                return "Error:-107";
                            }
                            ui.scrCls();
                            baseSystem.beep();
                            
                                ui.scrShowText("%P1400%F1ENTER %P1410CONFIRM PIN%P0020");
                                byte[] pinchange2 = ped.pedGetPinBlock((byte)(1), "4,6", System.Text.Encoding.ASCII.GetBytes(cardno), (byte)0, 30000);
                                ui.scrCls();
                                conf_pin = BitConverter.ToString(pinchange2);
                                conf_pin = conf_pin.Replace("-", "");
                                if (new_pin != conf_pin)
                                {
                                    ui.scrShowText("%P1400%F1PIN %P1410MISMATCH%P0020");
                                    return "Error:-108";
                                }
                        }
                    }
                    // Every reply starts "1|GET|", then the PAN (clear for modes "0" and "2",
                    // masked for "1" and "3"), expiry, track2data and name. Next come the PIN
                    // fields the flag collected, old before confirm, then sn. An hsmmode outside
                    // "0"–"3" returns "0".
                    if (isMag == true)
                    {
                        if (Pin_flag == "0")
                        {
                            if (hsmmode == "0" || hsmmode == "2")
                            {
                                // With mode "0", a stripe read and no PIN, the reply looks like
                                // "1|GET|4111111111111111|2712|<track2>|<name>|<sn>".
                                return "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data + "|" + name + "|" + sn;
                            }
                            else if ((hsmmode == "1") || (hsmmode == "3"))
                            {
                                return "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data + "|" + name + "|" + sn;
                            }
                            else
                            {
                                return "0";
                            }

                        }
                        else if (Pin_flag == "2")
                        {
                            if (hsmmode == "0" || hsmmode == "2")
                            {
                                // Only conf_pin is sent for flag "2"; it equals the new PIN block,
                                // since a mismatch has already returned -108.
                                return "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data + "|" + name + "|" + conf_pin + "|" + sn;
                            }
                            else if ((hsmmode == "1") || (hsmmode == "3"))
                            {
                                return "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data + "|" + name + "|" + conf_pin + "|" + sn;
                            }
                            else
                            {
                                return "0";
                            }

                        }
                        else if (Pin_flag == "3")
                        {
                            if (hsmmode == "0" || hsmmode == "2")
                            {
                                // Flag "3" sends the old PIN block before the confirm block.
                                return "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data + "|" + name + "|" + old_pin + "|" + conf_pin + "|" + sn;
                            }
                            else if ((hsmmode == "1") || (hsmmode == "3"))
                            {
                                return "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data + "|" + name + "|" + old_pin + "|" + conf_pin + "|" + sn;
                            }
                            else
                            {
                                return "0";
                            }
                        }
                    }
                    else
                    {
                        // Chip replies use the same layout as stripe replies, with chipdata,
                        // emvcode and panseqno added after sn.
                        if (Pin_flag == "0")
                        {
                            if (hsmmode == "0" || hsmmode == "2")
                            {
                                return "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data + "|" + name + "|" + sn + "|" + chipdata + "|" + emvcode + "|" + panseqno;
                            }
                            else if ((hsmmode == "1") || (hsmmode == "3"))
                            {
                                return "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data + "|" + name + "|" + sn + "|" + chipdata + "|" + emvcode + "|" + panseqno;
                            }
                            else
                            {
                                return "0";
                            }

                        }
                        else if (Pin_flag == "2")
                        {
                            if (hsmmode == "0" || hsmmode == "2")
                            {
                                return "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data + "|" + name + "|" + conf_pin + "|" + sn + "|" + chipdata + "|" + emvcode + "|" + panseqno;
                            }
                            else if ((hsmmode == "1") || (hsmmode == "3"))
                            {
                                return "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data + "|" + name + "|" + conf_pin + "|" + sn + "|" + chipdata + "|" + emvcode + "|" + panseqno;
                            }
                            else
                            {
                                return "0";
                            }
                        }
                        else if (Pin_flag == "3")
                        {
                            if (hsmmode == "0" || hsmmode == "2")
                            {
                                return "1" + "|" + "GET" + "|" + cardno + "|" + expdt + "|" + track2data + "|" + name + "|" + old_pin + "|" + conf_pin + "|" + sn + "|" + chipdata + "|" + emvcode + "|" + panseqno;
                            }
                            else if ((hsmmode == "1") || (hsmmode == "3"))
                            {
                                return "1" + "|" + "GET" + "|" + msk_pan + "|" + expdt + "|" + track2data + "|" + name + "|" + old_pin + "|" + conf_pin + "|" + sn + "|" + chipdata + "|" + emvcode + "|" + panseqno;
                            }
                            else
                            {
                                return "0";
                            }
                        }
                    }
                }
                else
                {
                    // With Pin_flag "1", getCardInfo receives the same hsmmode, keys, amount,
                    // transaction type and emode, and no card is read in this method itself.
                    swipedata = getCardInfo(hsmmode, PPK, DPK, amnt1,txntype,emode);

                    if (String.IsNullOrEmpty(swipedata) || swipedata == "0")
                    {
                        return "Error:-104";
                    }
                    // An empty result, "0" or "Error:-104" all become "Error:-104"; any other
                    // string from getCardInfo is returned unchanged.
                    if (swipedata != "Error:-104")
                    {
                        return swipedata;
                    }
                    else
                    {
                        return "Error:-104";
                    }
             }

            }
            catch (PedException e)
            {
                // A PedException raised anywhere in the try clears the screen, closes the magnetic
                // reader and returns "Error:-106", the same code as a card-wait timeout.
                ui.scrCls();
                Logg.Info("pax_getcardinfo:  ERR  : [" + e.Message + "]");
                mag.magClose();
                return "Error:-106";
            }
            catch (MagException me)
            {
                // A MagException logs its code, stack trace, source and message, closes the reader
                // and returns "Error:-103". Any other exception not caught inside leaves the
                // method.
                Logg.Info("pax_getcardinfo:  Ecode: [" + me.exceptionCode + "]");
                Logg.Info("pax_getcardinfo:  StTrc: [" + me.StackTrace + "]");
                Logg.Info("pax_getcardinfo:  Src  : [" + me.Source + "]");
                Logg.Info("pax_getcardinfo:  ERR  : [" + me.Message + "]");
                mag.magClose();
                return "Error:-103";
            }

            // This is reached only when no branch returned, for example when Pin_flag is not "0",
            // "1", "2" or "3" after a card was read.
            return "1";
        }
    }

}
