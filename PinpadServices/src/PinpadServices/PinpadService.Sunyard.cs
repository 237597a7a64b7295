/*
 * Reads card data from a pinpad through native Sunyard_ calls and returns it as pipe-separated
 * strings, and loads 32-character key values into the device. Func_getcardinfo initializes the
 * device, reads a details string into a 30-byte unmanaged buffer and keeps an 8-character form of
 * its second field in det_str. It then runs a transaction through Sunyard_DoTrans with a 200-byte
 * output buffer. Depending on the result code and hsmmode, it either checks text fields from that
 * buffer or builds its fields from the returned tag list. Func_loadkey passes the key text to
 * Sunyard_loadKey with a slot byte chosen by keyType. Each unmanaged buffer is freed in a finally
 * block, and caught exceptions become string codes.
 */
using System;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.InteropServices;
using log4net;
using System.IO;

namespace PinpadServices
{
    public partial class PinpadService : IPinpadService
    {
        /// <summary>
        /// Returns "0" when the details read fails or throws, or when Sunyard_DoTrans gives a code
        /// not handled below. Returns "Error:-NNN" for rejected modes, bad fields, device result
        /// codes and exceptions during the transaction. On success it returns a string starting
        /// "1|GET|" whose field order depends on the transaction result. det_str is not a local, so
        /// the value set in the first try block is the one appended to both success strings.
        /// </summary>
        public string Func_getcardinfo(string hsmmode, string PPK, string DPK, string amount)
        {

            Logg.Info("Func_getcardinfo:  INFO : Entered");

            // These six locals are filled only in the tag-list branch, from tags 5F24, 5F20, 99,
            // 5F34 and 57 in that order of tests. An absent tag leaves its value empty.
            String ExpDate = string.Empty;
            String KSN = string.Empty;
            String PAN = string.Empty;
            string track = string.Empty;
            String PINBlock = string.Empty;
            String MiniCard = string.Empty;
            // This call is outside both try blocks, so an exception it throws is not turned into a
            // return code here.
            Sunyard_initialize();
            IntPtr ptrout = IntPtr.Zero;

            // 30 bytes for the details text. PtrToStringAnsi reads up to the first zero byte, so
            // the native call is expected to write a terminated string within this space.
            ptrout = Marshal.AllocHGlobal(30);
            try
            {
                Logg.Info("Func_getcardinfo:  INFO : Sunyard_get Details");
                // Only a return of 1 counts as success; any other value gives "0", and the finally
                // block still frees the buffer.
                if (Sunyard_getDetails(ptrout) == 1)
                {

                    det_str = Marshal.PtrToStringAnsi(ptrout);
                    // The text must have at least two '|' fields. With fewer, indexing [1] throws
                    // IndexOutOfRangeException, which the SystemException catch turns into "0".
                    string[] splitdet_str = det_str.Split(new[] { '|' });
                    // det_str always ends up exactly 8 characters. A short field is zero-padded on
                    // the left, so "12345" becomes "00012345". A longer one keeps its last eight,
                    // so "ABCDEF123456789" (15 chars) gives Substring(7, 8) = "23456789".
                    if (splitdet_str[1].Length < 8)
                    {
                        det_str = splitdet_str[1].PadLeft(8, '0');
                    }
                    else
                    {
                        det_str = splitdet_str[1].Substring(splitdet_str[1].Length - 8, 8);
                    }
                }
                else
                {
                    return "0";
                }
            }
            catch (PinpadNotConnected e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "0";

            }
            catch (ArgumentException e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "0";

            }
            catch (IOException e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "0";

            }
            catch (SystemException e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "0";

            }
            catch (Exception e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "0";

            }
            finally
            {
                // Runs for the early returns as well as for normal exit. ptrout is not used after
                // this point.
                Marshal.FreeHGlobal(ptrout);
            }

            // Passed by ref to Sunyard_DoTrans so that the call can write back ActualCardType,
            // TagInfoListCount, TagInfoList and ErrMsg, which are read afterwards.
            EMVTransInfo emvtransinfo = new EMVTransInfo();

            string encTracker = "";
            string CardNo = "";
            string MaskedCardNo = "";
            string ExpirationDate = "";
            string CusName = "";
            string PinBlock = "";




            IntPtr ptrin = IntPtr.Zero;
            // 200 bytes for text that Sunyard_DoTrans may write. The later finally frees it on
            // every exit from the second try, including each early return.
            ptrin = Marshal.AllocHGlobal(200);

            // Settings for the transaction, written into the struct before the call. WaitCardTime
            // is 40 and CardType is 1.
            emvtransinfo.IsTrackEncrypt = 0;
            emvtransinfo.CardType = 1;
            emvtransinfo.WaitCardTime = 40;
            // Amount is padded to 12 characters before conversion, so "1500" becomes
            // "000000001500". PadLeft never shortens, so longer input is passed on whole.
            amount = amount.PadLeft(12, '0');
            emvtransinfo.Amount = HexStrToByte(amount);
            // Date and time come from the local clock as six digits each, for example "250131" and
            // "142530", and go through HexStrToByte like the amount.
            string TransDate = DateTime.Now.ToString("yyMMdd");
            string TransTime = DateTime.Now.ToString("HHmmss");
            emvtransinfo.TransDate = HexStrToByte(TransDate);
            emvtransinfo.TransTime = HexStrToByte(TransTime);
            emvtransinfo.TransType = 0;
            emvtransinfo.PINKeyIndex = 0;
            emvtransinfo.PINFormatType = 0x21;
            emvtransinfo.TrackKeyIndex = 0;
            try
            {
                // Mode 0x01 is the second argument. 0x02 means the result is text in ptrin, and
                // 0x01 means the result is in the struct's tag list. -99 and -123 both give
                // "Error:-104" and -125 gives "Error:-239". Any other value leaves the chain and
                // reaches the final return "0".
                Int32 retval = Sunyard_DoTrans(ref emvtransinfo, 0x01, ptrin);
                if (retval == 0x02)
                {
                    // hsmmode "3" and "1" read the same seven-or-more '|' fields: [2] card number,
                    // [3] expiry, [4] track, [5] name, [6] PIN block. The two branches differ only
                    // in the minimum track length.
                    if (hsmmode == "3")
                    {
                        // Fewer than seven fields makes an index throw IndexOutOfRangeException,
                        // which the outer SystemException catch turns into "Error:-106".
                        string[] splitstr = Marshal.PtrToStringAnsi(ptrin).Split(new[] { '|' });
                        CardNo = splitstr[2];
                        // Each field check below logs and returns "Error:-103" as soon as one
                        // field is too short. The length limits are minimums, so longer values
                        // pass.
                        if (CardNo.Length < 16)
                        {
                            Logg.Info("Func_getcardinfo:  ERR  : Invalid Card Number");
                            return "Error:-103";
                        }

                        // '*' is replaced first so masked digits from the device come out as 'X'.
                        // The mask keeps the first 6 and last 4 characters. For 16 characters,
                        // "X".PadLeft(6, 'X') gives six X, so "4111111111111111" becomes
                        // "411111XXXXXX1111", still 16 long.
                        CardNo = CardNo.Replace('*', 'X');
                        MaskedCardNo = CardNo.Substring(0, 6) + "X".PadLeft(CardNo.Length - 10, 'X') + CardNo.Substring(CardNo.Length - 4);

                        ExpirationDate = splitstr[3];
                        if (ExpirationDate.Length < 4)
                        {
                            Logg.Info("Func_getcardinfo:  ERR  : Invalid Card Expiry Date");
                            return "Error:-103";
                        }
                        encTracker = splitstr[4];
                        // Spaces are removed and letters uppercased before the length test, so "ab
                        // cd" counts as 4 characters "ABCD". This branch needs at least 64
                        // characters.
                        encTracker = encTracker.Replace(" ", "").ToUpper();
                        if (encTracker == null || encTracker.Length < 64)
                        {
                            Logg.Info("sunyard_getcardinfo:  ERR  : Invalid encTrack ");
                            return "Error:-103";
                        }
                        CusName = splitstr[5];
                        // Needs at least 25 characters; a shorter name rejects the whole read.
                        if (CusName.Length < 25)
                        {
                            Logg.Info("sunyard_getcardinfo:  ERR  : Incorrect Customer Name");
                            return "Error:-103";
                        }
                        PinBlock = splitstr[6];
                        if (PinBlock.Length < 16)
                        {
                            Logg.Info("sunyard_getcardinfo:  ERR  : Invalid Pinblock");
                            return "Error:-103";
                        }

                        // Eight fields: "1", "GET", masked card, expiry, track, name, PIN block,
                        // det_str. The unmasked CardNo is not returned.
                        return "1|GET|" + MaskedCardNo + "|" + ExpirationDate + "|" + encTracker + "|" + CusName + "|" + PinBlock + "|" + det_str;

                    }
                    else if (hsmmode == "1")
                    {
                        // Same parsing as the hsmmode "3" branch; only the track minimum differs.
                        string[] splitstr = Marshal.PtrToStringAnsi(ptrin).Split(new[] { '|' });

                        CardNo = splitstr[2];
                        if (CardNo.Length < 16)
                        {
                            Logg.Info("Func_getcardinfo:  ERR  : Invalid Card Number");
                            return "Error:-103";
                        }

                        CardNo = CardNo.Replace('*', 'X');

                        MaskedCardNo = CardNo.Substring(0, 6) + "X".PadLeft(CardNo.Length - 10, 'X') + CardNo.Substring(CardNo.Length - 4);

                        ExpirationDate = splitstr[3];
                        if (ExpirationDate.Length < 4)
                        {
                            Logg.Info("Func_getcardinfo:  ERR  : Invalid Card Expiry Date");
                            return "Error:-103";
                        }
                        encTracker = splitstr[4];
                        encTracker = encTracker.Replace(" ", "").ToUpper();
                        // This mode accepts a track of 32 characters or more, after the same space
                        // removal and uppercasing.
                        if (encTracker == null || encTracker.Length < 32)
                        {
                            Logg.Info("Func_getcardinfo:  ERR  : Invalid encTrack ");
                            return "Error:-103";
                        }

                        CusName = splitstr[5];
                        if (CusName.Length < 25)
                        {
                            Logg.Info("Func_getcardinfo:  ERR  : Incorrect Customer Name");
                            return "Error:-103";
                        }

                        PinBlock = splitstr[6];
                        if (PinBlock.Length < 16)
                        {
                            Logg.Info("Func_getcardinfo:  ERR  : Invalid Pinblock");
                            return "Error:-103";
                        }

                        return "1|GET|" + MaskedCardNo + "|" + ExpirationDate + "|" + encTracker + "|" + CusName + "|" + PinBlock + "|" + det_str;

                    }
                    else if (hsmmode == "0" || hsmmode == "2")
                    {

                        // Modes "0" and "2" are refused with "Error:-109" without reading the
                        // buffer and without a log line.
                        return "Error:-109";
                    }

                    // Reached for any hsmmode other than "0" to "3", including null.
                    Logg.Info("Func_getcardinfo:  ERR  : Sunyard_GetcardInfo");
                    return "Error:-103";

                }
                else if (retval == 0x01)
                {
                    // In this branch the results come from the struct's tag list; ActualCardType
                    // is only logged.
                    String TrackData = Marshal.PtrToStringAnsi(ptrin);
                    Logg.Debug("Func_getcardinfo:  INFO : ActualCardType=" + emvtransinfo.ActualCardType);
                    StringBuilder qrdata = new StringBuilder();
                    string icctag = string.Empty;
                    // Fixed text copied unchanged into the success string, between icctag and
                    // MiniCard.
                    string bit55 = "0060132201123212331";
                    String tagValue = string.Empty;
                    // A non-empty list is walked twice: first to build icctag, then to pull out
                    // five tags as separate values. An empty list gives "Error:-241".
                    if (emvtransinfo.TagInfoListCount != 0)
                    {
                        for (int i = 0; i < emvtransinfo.TagInfoListCount; i++)
                        {
                            // Every tag, including the five excluded in the next test, adds a tag
                            // and length header in hex. Tag 0x9F02 with Len 6 adds "9F0206", and
                            // tag 0x82 with Len 2 adds "8202". X2 gives at least two digits and
                            // more when needed. A tag matched by no block below adds only this
                            // header.
                            icctag = icctag + emvtransinfo.TagInfoList[i].Tag.ToString("X2") + emvtransinfo.TagInfoList[i].Len.ToString("X2");
                            // The five tags named here get no value added to icctag; the second
                            // loop handles them instead.
                            if ((emvtransinfo.TagInfoList[i].Tag.ToString("X2") != "5F24") && (emvtransinfo.TagInfoList[i].Tag.ToString("X2") != "5F20") && (emvtransinfo.TagInfoList[i].Tag.ToString("X2") != "99") && (emvtransinfo.TagInfoList[i].Tag.ToString("X2") != "5F34") && (emvtransinfo.TagInfoList[i].Tag.ToString("X2") != "57"))
                            {
                                // The blocks below test each tag in turn, and a tag matches at
                                // most one of them. icctag therefore follows the order of
                                // TagInfoList, not the order of these tests.
                                tagValue = string.Empty;

                                // Each block below appends the value bytes of one tag as hex, two
                                // characters per byte. A tag not named in any block adds no value
                                // to icctag. tagValue only holds the current tag's value hex,
                                // so it is cleared before every test.
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F02")
                                {


                                    // Reads Len bytes from Data. If Data holds fewer than Len, the
                                    // index throws and the outer catch returns "Error:-106". Each
                                    // byte becomes two hex characters, so Len 6 gives 12.
                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    // The Debug line logs the value; the Info line logs only its
                                    // length, which is twice Len.
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F02 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F02 Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F03")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F03 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F03 Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F26")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F26 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO Length :  9F26 : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F06")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F06 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F06 Length: " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "82")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  82 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  82 Length: " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F36")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F36 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F36 Length: " + tagValue.Length);
                                }


                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F07")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F07 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F07 Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F27")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F27 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F27 Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F34")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F34 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F34 Length: " + tagValue.Length);
                                }


                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "84")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  84 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  84 Length: " + tagValue.Length);
                                }


                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F1E")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F1E : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F1E Length: " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F10")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F10 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F10 Length: " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F09")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F09 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F09 Length: " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F33")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F33 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F33 Length: " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F1A")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F1A : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO LEngth :  9F1A : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F35")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F35 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F35 Length: " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "95")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  95 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  95 Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "5F2A")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  5F2A : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  5F2A Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9A")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9A : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9A Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F41")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F41 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F41 Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9C")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9C : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9C Length : " + tagValue.Length);
                                }

                                tagValue = string.Empty;
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "9F37")
                                {


                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  9F37 : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  9F37 Length : " + tagValue.Length);
                                }


                                tagValue = string.Empty;
                                // 4F is the last tag with a value block. To append another tag's
                                // value, a block of this shape is needed; otherwise that tag gets
                                // only its header in icctag.
                                if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "4F")
                                {
                                    for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                    {
                                        tagValue += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");
                                    }
                                    icctag += tagValue;
                                    Logg.Debug("Func_getcardinfo:  INFO :  4F : " + tagValue);
                                    Logg.Info("Func_getcardinfo:  INFO :  4F Length : " + tagValue.Length);
                                }


                            }

                        }
                        // Second pass over the same list, reading only the five tags that the
                        // first pass skipped.
                        for (int i = 0; i < emvtransinfo.TagInfoListCount; i++)
                        {

                            if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "5F24")
                            {

                                for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                {
                                    // The value hex is appended to ExpDate, and the result is cut
                                    // to its first four characters. Bytes 25 12 31 give "251231"
                                    // and then "2512". If the tag appears twice, the second value
                                    // is appended after "2512" and cut away again, so the first
                                    // one stays. A value under two bytes makes Substring throw,
                                    // which gives "Error:-106".
                                    ExpDate += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                }
                                ExpDate = ExpDate.Substring(0, 4);

                            }
                            if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "5F20")
                            {



                                for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                {
                                    // The value bytes are written as hex text, then passed to
                                    // HexStrToByte, and the resulting bytes are read as ASCII.
                                    // That text goes into the result in the position after the
                                    // track.
                                    KSN += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                }
                                byte[] arr = HexStrToByte(KSN);
                                KSN = Encoding.ASCII.GetString(arr);

                            }
                            if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "99")
                            {


                                for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                {
                                    // Kept as hex text and returned as it stands, after KSN.
                                    PINBlock += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                }
                            }
                            if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "5F34")
                            {


                                for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                {
                                    // Kept as hex text and returned as the last field of the
                                    // success string.
                                    MiniCard += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                }
                            }
                            if (emvtransinfo.TagInfoList[i].Tag.ToString("X2") == "57")
                            {


                                for (int j = 0; j < emvtransinfo.TagInfoList[i].Len; j++)
                                {
                                    // track stays as hex text in the result. PAN is taken from the
                                    // ASCII reading of the converted bytes and is cut to its first
                                    // 16 characters. Fewer than 16 throws
                                    // ArgumentOutOfRangeException, which the ArgumentException
                                    // catch turns into "Error:-106".
                                    track += emvtransinfo.TagInfoList[i].Data[j].ToString("X2");

                                }
                                byte[] trackArr = HexStrToByte(track);
                                PAN = Encoding.ASCII.GetString(trackArr).Substring(0, 16);

                            }

                        }
                    }
                    else if (emvtransinfo.TagInfoListCount == 0)
                    {
                        // An empty tag list gives "Error:-241" before ErrMsg is read.
                        Logg.Info("Func_getcardinfo:  ERR  : Sunyard_GetcardInfo");
                        return "Error:-241";
                    }

                    // ErrMsg is scanned to its first zero byte, and only the bytes before it are
                    // decoded. With no zero byte, the whole array is used. The message is logged
                    // when non-empty and does not change the result.
                    int end = 0;
                    for (end = 0; end < emvtransinfo.ErrMsg.Length; end++)
                    {

                        if (emvtransinfo.ErrMsg[end] == 0)
                        {

                            break;
                        }
                    }
                    string err = Encoding.ASCII.GetString(emvtransinfo.ErrMsg, 0, end);
                    if (!string.IsNullOrEmpty(err))
                    {
                        Logg.Info("Func_getcardinfo:  ERR :errorMsg=" + err);
                    }

                    // Masks PAN the same way as the text branch. If tag 57 was absent, PAN is
                    // empty and Substring throws, so the caller gets "Error:-106".
                    if (hsmmode == "1" || hsmmode == "3")
                    {
                        MaskedCardNo = PAN.Substring(0, 6) + "X".PadLeft(PAN.Length - 10, 'X') + PAN.Substring(PAN.Length - 4);
                        // Eleven fields: "1", "GET", masked PAN, ExpDate, track hex, KSN,
                        // PINBlock, det_str, icctag, bit55, MiniCard. Any field may be empty if
                        // its tag was missing.
                        return "1|GET|" + MaskedCardNo + "|" + ExpDate + "|" + track + "|" + KSN + "|" + PINBlock + "|" + det_str + "|" + icctag + "|" + bit55 + "|" + MiniCard;
                    }
                    else if (hsmmode == "0" || hsmmode == "2")
                    {

                        // As in the text branch, modes "0" and "2" are refused after the tags have
                        // been read.
                        return "Error:-109";
                    }

                    // Any hsmmode other than "0" to "3" ends here.
                    Logg.Info("Func_getcardinfo:  ERR  : Sunyard_GetcardInfo");
                    return "Error:-103";

                }
                else if (retval == -99)
                {
                    // -99 and -123 map to the same code, "Error:-104".
                    Logg.Info("Func_getcardinfo:  ERR  : Sunyard_GetcardInfo");
                    return "Error:-104";

                }
                else if (retval == -123)
                {
                    Logg.Info("Func_getcardinfo:  ERR  : Sunyard_GetcardInfo");
                    return "Error:-104";
                }
                else if (retval == -125)
                {
                    // -125 has its own code, "Error:-239".
                    Logg.Info("Func_getcardinfo:  ERR  : Sunyard_GetcardInfo");
                    return "Error:-239";
                }
            }
            catch (PinpadNotConnected e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "Error:-106";

            }
            catch (ArgumentException e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "Error:-106";

            }
            catch (IOException e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "Error:-106";

            }
            catch (SystemException e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "Error:-106";

            }
            catch (Exception e)
            {
                Logg.Info("Func_getcardinfo  : ERR: [" + e.Message + "]");
                return "Error:-106";

            }
            finally
            {
                // Frees the transaction buffer on every exit from the try, including the early
                // returns inside it.
                Marshal.FreeHGlobal(ptrin);
            }

            // Reached when Sunyard_DoTrans returns a code other than 0x01, 0x02, -99, -123 or
            // -125.
            return "0";
        }






        /// <summary>
        /// Returns "1" only when Sunyard_loadKey reports 0x01 for a known keyType. Every other
        /// outcome, including caught exceptions, gives "0".
        /// </summary>
        public string Func_loadkey(string keyType, string keyValue)
        {

            Logg.Info("Func_loadkey   :  INFO : Entered");

            IntPtr ptrin = IntPtr.Zero;
            IntPtr ptrout = IntPtr.Zero;
            // Only exactly 32 characters are accepted, checked before any memory is allocated. The
            // check sits outside the try, so a null keyValue throws here instead of returning "0".
            if (keyValue.Length != 32)
            {

                return "0";
            }

            // Copies the key text into unmanaged memory as ANSI. The finally block frees it on
            // every path out of the try.
            ptrin = Marshal.StringToHGlobalAnsi(keyValue);
            try
            {
                // keyType "0" to "3" select slot bytes 0x00 to 0x03. The four branches differ only
                // in that byte.
                if (keyType == "0")
                {

                    // The key is loaded only when the call returns 0x01; any other value gives
                    // "0".
                    if (Sunyard_loadKey(0x00, ptrin) == 0x01)
                    {
                        return "1";
                    }

                    return "0";
                }
                else if (keyType == "1")
                {

                    if (Sunyard_loadKey(0x01, ptrin) == 0x01)
                    {
                        return "1";

                    }

                    return "0";
                }
                else if (keyType == "2")
                {
                    if (Sunyard_loadKey(0x02, ptrin) == 0x01)
                    {
                        return "1";
                    }

                    return "0";
                }
                else if (keyType == "3")
                {
                    if (Sunyard_loadKey(0x03, ptrin) == 0x01)
                    {
                        return "1";
                    }

                    return "0";
                }


            }
            catch (PinpadNotConnected e)
            {
                Logg.Info("Func_loadkey   : ERR  : [" + e.Message + "]");
                return "0";

            }
            catch (ArgumentException e)
            {
                Logg.Info("Func_loadkey   : ERR  : [" + e.Message + "]");
                return "0";

            }
            catch (IOException e)
            {
                Logg.Info("Func_loadkey   : ERR  : [" + e.Message + "]");
                return "0";

            }
            catch (SystemException e)
            {
                Logg.Info("Func_loadkey   : ERR  : [" + e.Message + "]");
                return "0";

            }
            catch (Exception e)
            {
                Logg.Info("Func_loadkey   : ERR  : [" + e.Message + "]");
                return "0";

            }
            finally
            {
                // Releases the memory from StringToHGlobalAnsi whether the load succeeded, failed
                // or threw.
                Marshal.FreeHGlobal(ptrin);
            }
            // Reached when keyType is not "0" to "3", including null, after the allocation has
            // been freed.
            return "0";
        }

    }

}
