// Stand-in for AF_SDK, the AF60S pin pad's USB library: no AF60S pad is here. Each call answers
// in the SDK's JSON form (errCode "3030" for success) from the PINPAD_SIM device file: the pad is
// connected when pinpad=AF60S, and the card, its EMV tags and the PIN blocks come from the file.
// Tags that the service sets are kept for the life of the object, as the pad keeps them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace AF_SDK
{
    public class USBSendDataUtil
    {
        private readonly Dictionary<int, byte[]> setTags = new Dictionary<int, byte[]>();
        private int pinTurn;

        public bool ConnectToReader()
        {
            return DeviceSim.Get("pinpad") == "AF60S";
        }

        public void DisconnectFromReader() { }

        public string afGetDevicesInfo()
        {
            return JsonConvert.SerializeObject(new { errCode = "3030", firmwareVersion = DeviceSim.Get("firmware"), sn = DeviceSim.Get("serial") });
        }

        /// <summary>The requested tags that the card or the pad holds, as TLVs behind a 4-digit byte count.</summary>
        public string afGetEMVTlvDataList(string tags)
        {
            Dictionary<int, byte[]> card = DeviceSim.CardTags();
            var tlv = new StringBuilder();
            foreach (int tag in DeviceSim.ParseTags(tags))
            {
                byte[] value;
                if (setTags.TryGetValue(tag, out value) || card.TryGetValue(tag, out value))
                {
                    tlv.Append(tag.ToString(tag > 0xFF ? "X4" : "X2")).Append(value.Length.ToString("X2")).Append(DeviceSim.ToHex(value));
                }
            }
            return Reply(tlv.ToString());
        }

        /// <summary>Keeps the given TLVs; a run that is not whole TLVs is refused.</summary>
        public string afSetEMVTlvData(string tlv)
        {
            try
            {
                foreach (var kv in DeviceSim.ParseTlv(tlv))
                {
                    setTags[kv.Key] = kv.Value;
                }
                return Reply("");
            }
            catch (ArgumentException)
            {
                return JsonConvert.SerializeObject(new { errCode = "3031", data = "" });
            }
        }

        /// <summary>The stand-in holds no DUKPT keys: the track comes back as its hex.</summary>
        public string afGetEncTrack(string track2, int keyId, string keyIdHex, string keyType)
        {
            return Reply(DeviceSim.ToHex(Encoding.ASCII.GetBytes(track2)));
        }

        public string afGetPinBlock(int timeoutSec, int[] pinLens, bool beep, int mode, string random, string ksn, out string errCode)
        {
            errCode = "3030";
            return JsonConvert.SerializeObject(new { errCode, pinBlock = DeviceSim.PinBlock(pinTurn++) });
        }

        /// <summary>
        /// Waits for the card: on a swipe or chip card, track2 carries the card's JSON and jsonMsg the
        /// PIN block; with no card both are empty and jsonMsg reports the timeout.
        /// </summary>
        public string afTransPay(int transType, string amount, string currency, int timeout, string cardTypes, int pinMode, int[] kids, string transUIData, int dkid, string random, string ksn, out string track2, out string jsonMsg)
        {
            string card = DeviceSim.Get("card");
            if (card != "swipe" && card != "chip")
            {
                track2 = "";
                jsonMsg = JsonConvert.SerializeObject(new { errCode = "1012", errMsg = "Operation timeout" });
                return jsonMsg;
            }
            foreach (var kv in DeviceSim.ParseTlv(transUIData))
            {
                setTags[kv.Key] = kv.Value;
            }
            Dictionary<int, byte[]> tags = DeviceSim.CardTags();
            byte[] aid;
            if (card == "chip" && tags.TryGetValue(0x4F, out aid))
            {
                setTags[0x9F06] = aid;
            }
            setTags[0x9F02] = DeviceSim.Hex((amount + "00").PadLeft(12, '0'));
            setTags[0x9A] = DeviceSim.Hex(DateTime.Now.ToString("yyMMdd"));
            setTags[0x9F37] = Guid.NewGuid().ToByteArray().Take(4).ToArray();
            string track = DeviceSim.Get("track2") ?? "";
            string[] fields = track.Split('=');
            byte[] seq;
            track2 = JsonConvert.SerializeObject(new
            {
                track2Data = track,
                cardNumber = fields[0],
                expired = fields.Length > 1 && fields[1].Length >= 4 ? fields[1].Substring(0, 4) : "",
                crdsqn = tags.TryGetValue(0x5F34, out seq) ? DeviceSim.ToHex(seq) : "",
                icData = card == "chip" ? "1" : "0"
            });
            jsonMsg = JsonConvert.SerializeObject(new { errCode = "3030", pinBlock = DeviceSim.PinBlock(pinTurn++) });
            return jsonMsg;
        }

        /// <summary>
        /// The card's second generate-AC: it allows the transaction only when the issuer approved it
        /// (8A "00") and the issuer authentication data (91) is the one the card expects (arpc).
        /// </summary>
        public string afSendOnlineTransResult(int result, string tlv)
        {
            Dictionary<int, byte[]> received = DeviceSim.ParseTlv(tlv);
            byte[] arc, auth;
            bool approved = received.TryGetValue(0x8A, out arc) && Encoding.ASCII.GetString(arc) == "00";
            bool verified = received.TryGetValue(0x91, out auth) && DeviceSim.ToHex(auth) == (DeviceSim.Get("arpc") ?? "").ToUpper();
            string errMsg = approved && verified ? "Allow transaction" : "Rejection of the transaction";
            return JsonConvert.SerializeObject(new { errCode = "3030", errMsg });
        }

        public string afUpdateWorkingKey(string pinKey, string macKey, string desKey, int keyType, int keyIndex)
        {
            return KeyReply(pinKey + macKey + desKey);
        }

        public string afUpdateMasterKey(string key, int keyType, int keyIndex)
        {
            return KeyReply(key);
        }

        public static string HexToString(string hex)
        {
            return Encoding.ASCII.GetString(DeviceSim.Hex(hex));
        }

        public static string ByteArrayToHexString(byte[] bytes)
        {
            return DeviceSim.ToHex(bytes);
        }

        private static string Reply(string data)
        {
            return JsonConvert.SerializeObject(new { errCode = "3030", data = (data.Length / 2).ToString("X4") + data });
        }

        /// <summary>A key is taken when it is 32 hex characters (a double-length DES key).</summary>
        private static string KeyReply(string key)
        {
            bool valid = key.Length == 32 && key.All(Uri.IsHexDigit);
            return JsonConvert.SerializeObject(valid
                ? new { errCode = "3030", responseCode = "1000", errMsg = "" }
                : new { errCode = "3031", responseCode = "", errMsg = "Invalid key" });
        }
    }
}
