using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Xml;
using com.pax.mposapi;
using MposApi = com.pax.mposapi;

namespace PinpadServices
{
    public partial class PinpadService : IPinpadService
    {
        #region Card state
        /// <summary>
        /// Amount of the current request, which the EMV kernel asks Pax_emv for.
        /// </summary>
        public static string amnt;

        /// <summary>
        /// Candidate applications the kernel last offered.
        /// </summary>
        private static MposApi.model.EMV_CANDLIST[] mEMV_CANDLIST;

        private bool isCashDeposit = false;
        private bool isBalanceEnquiry = false;
        private bool isCashWdl = false;
        private int cardType;
        private TrackData track_clr;
        private TrackData track_bcd;
        private TrackData track;
        private string name = null;
        private string expdt = null;
        private string cardno = null;
        private string track2data = null;
        private string msk_pan = null;
        private string pan = null;
        private bool expiredCard = false;
        private EMVData emvData2;
        private string det_str = null;
        private string dname = null;
        private string track_data = null;
        private string enctrack2data = null;
        #endregion

        #region Sunyard
        [DllImport("Sunyard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Sunyard_initialize();

        [DllImport("Sunyard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Sunyard_getDetails(IntPtr details);

        [DllImport("Sunyard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Sunyard_DoTrans(ref EMVTransInfo transInfo, int mode, IntPtr reply);

        [DllImport("Sunyard.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int Sunyard_loadKey(int keyType, IntPtr key);

        /// <summary>
        /// Hex digit pairs to bytes: "001500" gives 00 15 00.
        /// </summary>
        private byte[] HexStrToByte(string hex)
        {
            return StringToByteArray(hex);
        }
        #endregion

        /// <summary>
        /// Reads the pad's model and port from the PINPAD component of Config.xml, the file
        /// URLBuilder reads. Returns the port and sets deviceName; null when there is no such file or
        /// component.
        /// </summary>
        public string readPortName(ref string deviceName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(URLBuilder.CONFIG_FILE);
                var docPinpad = doc.SelectSingleNode(@"//root/component[@ID='PINPAD']/properties");
                deviceName = docPinpad.SelectSingleNode("device").InnerText;
                return docPinpad.SelectSingleNode("port").InnerText;
            }
            catch (Exception e)
            {
                Logg.Info("readPortName   : ERR  : [" + e.Message + "]");
                return null;
            }
        }

        /// <summary>
        /// Reads a card on the configured pad: PAX, AF60S and SUNYARD through their libraries, any
        /// other model over its serial port with message 1.
        /// </summary>
        public string getCardInfo(string hsmmode, string PPK, string DPK, string amount, string txnType, string emode)
        {
            Logg.Info("getCardInfo   :  INFO : Entered");
            string device = null;
            readPortName(ref device);
            if (device == "PAX")
            {
                return pax_getcardinfo(hsmmode, PPK, DPK, amount, txnType, emode);
            }
            if (device == "AF60S")
            {
                return af_s.af_readcard(hsmmode, PPK, DPK, amount, txnType, emode);
            }
            if (device == "SUNYARD")
            {
                return Func_getcardinfo(hsmmode, PPK, DPK, amount);
            }
            string reply = form_Req_Msg("1", (hsmmode == "2" ? "0" : hsmmode) + "|" + PPK + "|" + DPK + "|" + emode, amount);
            // As in ChangePin: "0" and a code is the pad's error, else a count leads the fields.
            if (reply.Substring(0, 1) == "0")
            {
                return "Error:-" + reply.Substring(1, 3);
            }
            return reply.Substring(3);
        }

        /// <summary>
        /// Sends one request to the serial pad on the configured port and returns the body of its
        /// reply. Both are framed as STX, FS, the body ("msgId|data|extra"), ETX and the two-digit
        /// LRC of the body; a reply that fails checkLRC gives "0".
        /// </summary>
        public string form_Req_Msg(string msgId, string data, string extra)
        {
            string device = null;
            string body = msgId + "|" + data + "|" + extra;
            using (SerialPort port = new SerialPort(readPortName(ref device), 9600, Parity.None, 8, StopBits.One))
            {
                port.ReadTimeout = 90000;
                port.Open();
                port.Write("\x02\x1C" + body + "\x03" + ucGetLRC(body));
                string reply = port.ReadTo("\x03") + "\x03" + (char)port.ReadChar() + (char)port.ReadChar();
                reply = reply.Substring(reply.IndexOf('\x02'));
                Logg.Info("form_Req_Msg   :  INFO : message " + msgId + " reply length " + reply.Length);
                if (checkLRC(reply) != "1")
                {
                    return "0";
                }
                return reply.Substring(2, reply.Length - 5);
            }
        }

        /// <summary>
        /// Makes fresh PAX managers, so each read starts from a clean device state.
        /// </summary>
        private void config_Pax()
        {
            baseSystem = new BaseSystemManager();
            ui = new UIManager();
            mag = new MagManager();
            icc = new IccManager();
            ped = new PedManager();
            emv = new EmvManager();
        }

        /// <summary>
        /// Loads a key into a PAX key slot; "1" when loaded, "0" otherwise.
        /// </summary>
        public string pax_load_key(string keySlot, string key)
        {
            Logg.Info("pax_load_key   :  INFO : Entered");
            try
            {
                ped.pedWriteKey(Convert.ToByte(keySlot), StringToByteArray(key));
                return "1";
            }
            catch (Exception e)
            {
                Logg.Info("pax_load_key     : ERR : [" + e.Message + "]");
                return "0";
            }
        }
    }
}
