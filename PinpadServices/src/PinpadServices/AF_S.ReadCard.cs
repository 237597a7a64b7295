/*
 * Reads a card through the connected pinpad reader and returns its details as one '|'-separated
 * string. af_readcard connects to the reader, gets card and PIN-block JSON from card_data,
 * encrypts track 2 through AF_Manager, then reads and adjusts several EMV tags with GetEMVTlvData
 * and SetEMVTlvData. It builds a reply with either the full or the masked PAN, chosen by hsmmode.
 * Card values are kept in class fields (cardno, expdt, track2data, name, msk_pan, expiredCard),
 * and most of them are cleared once the reply is built. Failures come back as strings starting
 * "Error:-": card_data's own error, -300 when the reader does not connect, or -104 for any
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Configuration;
using log4net;
using Newtonsoft.Json.Linq;

using AF_SDK;
using Newtonsoft.Json;

namespace PinpadServices
{
    partial class AF_S
    {
         /// <summary>
        /// Get card details
        /// </summary>
        /// <param name="hsmmode">HSM mode</param>
        /// <param name="PPK">EPP key</param>
        /// <param name="DPK">DUKPT key</param>
        /// <param name="amount">Txn amount</param>
        /// <param name="txnType">Txn type</param>
        public string af_readcard(string hsmmode, string PPK, string DPK, string amount, string txnType, string emode)
        {
            
            Logg.Info("af_getcardinfo:  INFO : Entered");
            try
            {
                // expiredCard is a class field, so resetting it here keeps an earlier card's
                // expired result from carrying into this read.
                expiredCard = false;
                string cardseries = null;
                string emv_data = null;
                string opBufferPIN = "";
                string RawCardPIN = null;
                string serialno = null;
                string SecData2 = null;
                string datatosend = null;
                string SerNum = null;
                // serialno is read before connecting and is sent as the eighth field of the reply.
                serialno = Getafserialno();

                if (AF_Manager.ConnectToReader())
                {

                    // card_data returns either a string containing "Error:-" or two JSON objects
                    // joined by '|': card details first, PIN block second.
                    datatosend = card_data(amount, txnType);
                    
                   
                    if (!datatosend.Contains("Error:-"))
                    {
                        Logg.Info("enter to if condition");
                        // A reply without a '|' leaves readcarddata with one element, so reading
                        // index 1 throws and the outer catch returns Error:-104.
                        string[] readcarddata = datatosend.Split(new char[] { '|' });
                        string carddata = readcarddata[0];
                        string pindata = readcarddata[1];
                        dynamic jsonCarddata = JsonConvert.DeserializeObject(carddata);
                        track2data = jsonCarddata.track2Data;
                        Logg.Debug("plain track to data. " + track2data.Length);
                        cardno = jsonCarddata.cardNumber;
                        cardseries = jsonCarddata.crdsqn;

                        string exp_date = jsonCarddata.expired;
                        // A six-character expiry keeps only its first four characters, the yyMM
                        // form that isCardExpired compares; any other length is used unchanged.
                        if (exp_date.Length == 6)
                        {
                            expdt = exp_date.Substring(0, 4);
                            
                        }
                        else
                        {
                            expdt = exp_date;
                        }

                        string iccData = jsonCarddata.icData;
                        dynamic jsonOpBuffer = JsonConvert.DeserializeObject(pindata);


                        RawCardPIN = jsonOpBuffer.pinBlock;
                        Logg.Debug("encrypeted opbufferpin. " + RawCardPIN.Length);
                        // opBufferPIN stays "" unless this block runs with a non-empty pin block;
                        // an empty value throws further down and ends in Error:-104.
                        opBufferPIN = RawCardPIN.ToUpper();
                        Logg.Debug("encrypeted opbufferpin upper case. " + RawCardPIN.Length);
                    }
                    // The error from card_data is returned unchanged, and the reader is not
                    // disconnected on this path.
                    if (datatosend.Contains("Error:-"))
                    {   
                        return datatosend;
                    }
                    string afkeyid = "00000000";
                    string afkeytype="41";
                    int DUKEPTID = 2;
                    // The plain track 2 is replaced by the data field of the encryption reply,
                    // made with DUKPT id 2, key id "00000000" and key type "41"; the first four
                    // characters of that field are then dropped.
                    dynamic encrypttrack = JsonConvert.DeserializeObject(AF_Manager.afGetEncTrack(track2data, DUKEPTID, afkeyid, afkeytype));
                    track2data = encrypttrack.data;
                    track2data = track2data.Substring(4);
                    Logg.Debug("encrypeted track to data. " + track2data.Length);
                    track2data = track2data.ToUpper();
                    Logg.Debug("encrypeted track to data upper case. " + track2data.Length);

                    // GetEMVTlvData returns tag, length and value as hex, so Substring(6) skips
                    // the 4-character tag and 2-character length of 5F20 before the value is
                    // turned into text.
                    string cardhldr = GetEMVTlvData("5F20");
                    name = USBSendDataUtil.HexToString(cardhldr.Substring(6));

                    // Writes tag 9F15 with length 02 and the two-byte value 6012.
                    SetEMVTlvData("9F15026012");
                    String dataaf91 = GetEMVTlvData("91");
                    Logg.Info("afs 91 get value " + dataaf91.Length);
                    String dataaf9f40 = GetEMVTlvData("9F40");
                    Logg.Info("afs 9f40 get value " + dataaf9f40.Length);
                    string tag_9F08 = GetEMVTlvData("9F08");
                    // appversion keeps the length byte and value of 9F08, while cardverno keeps
                    // only the value. For a reply "9F08020002", appversion is "020002" and
                    // cardverno is "0002", so "9F09"+appversion forms a complete TLV for 9F09.
                    string cardAID = GetEMVTlvData("9F06")?.Substring(6);
                    string appversion = tag_9F08?.Substring(4);
                    string cardverno = tag_9F08?.Substring(6);
                    // mAIDVersion is read as rows "AID~version" separated by '|'. A row without
                    // '~' throws, and the outer catch turns that into Error:-104.
                    if (mAIDVersion!=null && mAIDVersion.Length > 0)
                    {
                        foreach (string aidrow in mAIDVersion.Split(new char[] { '|' }))
                        {
                            string[] aidsplit=aidrow.Split(new char[] { '~' });
                            if(aidsplit[0].ToUpper() == cardAID.ToUpper() && aidsplit[1].ToUpper() == cardverno.ToUpper())
                            {
                                Logg.Info("af_getcardinfo:  INFO : AID and card version number matches with configured version. Read version from 9F08 and setting to 9F09");
                                Logg.Info("app version is " + appversion);
                                SetEMVTlvData("9F09"+appversion);
                                string emv_get9f090103 = GetEMVTlvData(alltags);
                                Logg.Info("afs get9f09 get value " + emv_get9f090103.Length);
                                break;
                            }
                        }
                    }

                    
                    Logg.Info("af_getcardinfo:  ERR  : Card is Expire. " + expiredCard.ToString());
                    
                    // isCardExpired treats any failed comparison as expired, so a bad expiry also
                    // sets expiredCard here.
                    if (isCardExpired(expdt))
                    {
                        Logg.Info("af_getcardinfo:  ERR  : Card is Expired.");
                        expiredCard = true;
                    }

                    // Substring(4) drops the 2-character tag and 2-character length. This line is
                    // outside the inner try, so a reply shorter than four characters goes to the
                    // outer catch.
                    String dataaf8E = GetEMVTlvData("8E").Substring(4);
                    Logg.Info("af_getcardinfo:  INFO  : 8E  Length :" + dataaf8E.Length);
                    String dataaf95 = GetEMVTlvData("95").Substring(4);
                    Logg.Info("af_getcardinfo:  INFO  :  95 (TVR) Length :" + dataaf95.Length);
                    try
                    {
                        if (dataaf8E != null)
                        {
                            //Match success cvmrule 
                            Logg.Info("8e " + dataaf8E.Substring(17, 2).Equals("20").ToString() + "expire " + expiredCard.ToString());
                            // 9F09 keeps its value only when the two characters at offset 17 of
                            // the 8E value are "20" and the card is not expired. Otherwise 9F09 is
                            // overwritten with the two-byte value 0064, replacing any version
                            // copied from 9F08 above.
                            if (dataaf8E.Substring(17, 2).Equals("20") && !expiredCard)
                            {
                                Logg.Info("af_getcardinfo:  INFO  : Neither purchase nor Expired card");
                            }
                            else
                            {
                                Logg.Info("af_getcardinfo:  INFO  : Setting 9f09 as 0064 for expired and purchase card");
                                string bb = GetEMVTlvData("9F09");
                                Logg.Info("af_getcardinfo:  INFO  : Setting 9f09 as 0064 for expired and purchase card value is" + bb.Length);
                                SetEMVTlvData("9F09020064");
                                string cc = GetEMVTlvData("9F09");
                                Logg.Info("af_getcardinfo:  INFO  : Setting 9f09 as 0064 for expired and purchase card value is" + cc.Length);
                            }
                        }
                    }
                    catch (PinpadNotConnected pnc)
                    {
                        Logg.Info("af_getcardinfo:  ERR  : " + pnc.Message);
                    }
                    catch (ArgumentException arg)
                    {
                        Logg.Info("af_getcardinfo:  ERR  : " + arg.Message);
                    }
                    catch (System.IO.IOException io)
                    {
                        Logg.Info("af_getcardinfo:  ERR  : " + io.Message);
                    }
                    catch (SystemException sys)
                    {
                        Logg.Info("af_getcardinfo:  ERR  : " + sys.Message);
                    }
                    catch (Exception ex)
                    {
                        Logg.Info("af_getcardinfo:  ERR  : " + ex.Message);
                    }
                    string country = GetEMVTlvData("5F28");
                    // SerNum is a fixed value sent as the tenth reply field.
                    SerNum = "0060132201123212331";
                    // Writes 9F39 with length 01 and value 05 before the tag groups are read.
                    SetEMVTlvData("9F390105");
                    string poscode = GetEMVTlvData("9F39");
                    Logg.Info("af_getcardinfo:  INFO  : Setting 9F39" + poscode.Length);

                    string tag5FP2 = GetEMVTlvData(alltags1);
                    Logg.Debug("af_getcardinfo:  INFO  : icc data alltags1 " + tag5FP2.Length);
                    string tag84 = GetEMVTlvData(alltags2);
                    Logg.Debug("af_getcardinfo:  INFO  : icc data alltags2 " + tag84.Length);

                    string serialnotag9F1E = GetEMVTlvData("9F1E");
                    // A 9F1E TLV longer than 22 characters is cut to its last 16 hex characters
                    // and rebuilt with length 08. For a 10-byte value, "9F1E0A" plus 20 hex
                    // characters (26 in all) becomes "9F1E08" plus the last 16.
                    if (serialnotag9F1E.Length > 22)
                    {
                        serialnotag9F1E = serialnotag9F1E.Substring(serialnotag9F1E.Length - 16);
                        serialnotag9F1E = "9F1E08" + serialnotag9F1E;
                        Logg.Info("af_getcardinfo:  INFO  : Setting 9F1E " + serialnotag9F1E.Length);
                    }
                   
                    // The ICC data is the alltags1 group, then 9F1E, then the alltags2 group, in
                    // that order.
                    emv_data = tag5FP2 + serialnotag9F1E + tag84;
                    Logg.Info("af_getcardinfo:  INFO  : icc data tag1 substring" + tag5FP2.Substring(2).Length);
                    Logg.Info("af_getcardinfo:  INFO  : icc data tag2 substring" + tag84.Substring(2).Length);
                    emv_data = emv_data.ToUpper();
                    Logg.Info("icc data. " + emv_data.Length);

                    Logg.Info("af_getcardinfo:  INFO  :  5F28-Country_code Length " + country.Length);
                    if (hsmmode == "1" || hsmmode == "3")
                    {

                        // The masked PAN keeps the first six and last four digits with X between
                        // them; a 16-digit PAN gives 6 + 6 X + 4 = 16 characters. A PAN shorter
                        // than 10 digits gives a negative pad width, which throws.
                        msk_pan = cardno.Substring(0, 6) + "X".PadLeft(cardno.Length - 10, 'X') + cardno.Substring(cardno.Length - 4);
                        // Only one character is removed, so a 19-digit PAN (6 + 9 + 4) becomes 18
                        // characters.
                        if (msk_pan.Length > 16)
                        {
                            msk_pan = msk_pan.Remove(msk_pan.Length - 1);
                        }
                    }
                   
                    // Throwing here sends an empty PIN block to the outer catch, which disconnects
                    // the reader and returns Error:-104.
                    if (opBufferPIN == "")
                    {
                        throw new NullReferenceException();
                    }

                    if (hsmmode == "0" || hsmmode == "2")
                    {
                        // Reply fields after "1|GET" are PAN, expiry, encrypted track 2, name, PIN
                        // block, serial number, ICC data, SerNum and card sequence number. Modes 0
                        // and 2 send the full PAN.
                        SecData2 = "1|GET|" + cardno + "|" + expdt + "|" + track2data + "|" + name + "|" + opBufferPIN + "|" + serialno + "|" + emv_data + "|" + SerNum + "|" + cardseries ;
                        // The shared fields and locals that hold card data are cleared before
                        // returning.
                        cardno = expdt = track2data = name = null;
                        SerNum = emv_data = serialno = opBufferPIN = cardseries = null;
                        
                        return SecData2;
                    }
                    if (hsmmode == "1" || hsmmode == "3")
                    {
                        // Modes 1 and 3 send the same layout, with the masked PAN in place of the
                        // full one.
                        SecData2 = "1|GET|" + msk_pan + "|" + expdt + "|" + track2data + "|" + name + "|" + opBufferPIN + "|" + serialno + "|" + emv_data + "|" + SerNum + "|" + cardseries ;
                        msk_pan = expdt = track2data = name = null;
                        SerNum = emv_data = serialno = opBufferPIN = cardseries = null;
                        return SecData2;
                    }
                   // Any other hsmmode returns "0" after all the tag work is done, and the card
                   // fields stay set.
                   return "0";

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
                // Every exception in the read, including the NullReferenceException thrown for an
                // empty PIN block, disconnects the reader before Error:-104 is returned.
                AF_Manager.DisconnectFromReader();
                return "Error:-104";
            }

        }
        /// <summary>
        /// Check whether card is expired or not.
        /// </summary>
        private bool isCardExpired(String cardDate)
        {
            // Returns false only when the comparison succeeds and the expiry is not before this
            // month. Every other case, including a null cardDate, reaches the final return true.
            try
            {
                DateTime dt = new DateTime();
                dt = DateTime.Now;
                String dtstr = dt.ToString("yyMM");
                // This is a string comparison of the 4-character yyMM expiry with this month, so
                // a card stays valid until the end of its expiry month.
                if (cardDate.CompareTo(dtstr) >= 0)
                {
                    return false;
                }
            }
            catch (PinpadNotConnected pnc)
            {
                Logg.Info("Card Expired   " + pnc.Message);

            }
            catch (ArgumentException arg)
            {
                Logg.Info("Card Expired  " + arg.Message);

            }
            catch (SystemException sys)
            {
                Logg.Info("Card Expired  " + sys.Message);
            }
            catch (Exception ex)
            {
                Logg.Info("Card Expired  " + ex.Message);
            }
            return true;
        }



    }
}
