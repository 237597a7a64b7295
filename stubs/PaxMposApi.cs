// Stand-in for the PAX MPOS .NET API (com.pax.mposapi): no PAX pad is here. The managers answer
// from the PINPAD_SIM device file (serial, how the card is presented, its tracks and EMV tags,
// the PIN blocks entered), and the EMV kernel runs its steps over the card's tags, calling back
// the EmvCallbackHandler it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.pax.mposapi.DataModel;
using com.pax.mposapi.model;

namespace com.pax.mposapi.DataModel
{
    /// <summary>The SDK's three spellings name the same three modes.</summary>
    public enum EncryptionMode
    {
        NON_ENCRYPT = 0, NONE = 0, Clear = 0,
        TDK = 1, BCD = 1,
        TDES = 2, Encrypted = 2
    }
}

namespace com.pax.mposapi.model
{
    public class EMV_APPLIST
    {
        public byte[] AppName = new byte[33];
        public byte[] AID = new byte[17];
        public byte AidLen;
        public int FloorLimit;
        public int Threshold;
        public byte[] TACDefault = new byte[6];
        public byte[] TACDenial = new byte[6];
        public byte[] TACOnline = new byte[6];
        public byte[] dDOL = new byte[256];
    }

    public class EMV_CANDLIST
    {
    }

    public class EMV_PARAM
    {
        public byte[] CountryCode = new byte[2];
        public byte[] TransCurrCode = new byte[2];
        public byte TerminalType;
        public byte SurportPSESel;
        public byte TransType;
        public byte[] Capability = new byte[3];
        public byte[] ExCapability = new byte[5];
    }
}

namespace com.pax.mposapi
{
    public class PedException : Exception
    {
        public PedException(int code) : base("PED error " + code) { }
    }

    public class MagException : Exception
    {
        public int exceptionCode;

        public MagException(int code) : base("MAG error " + code)
        {
            exceptionCode = code;
        }
    }

    public class TrackData
    {
        public byte[] track1;
        public byte[] track2;
    }

    public class TlvData
    {
        public byte[] data;
    }

    public interface EmvCallbackHandler
    {
        int onWaitAppSel(int tryCnt, int appNum, EMV_APPLIST[] apps);
        int onInputAmount(string[] amts);
        void onAdviceProc();
        int onCandAppSel(int arg0, int arg1, EMV_CANDLIST[] arg2);
        int onCertVerify();
        int onGetHolderPwd(int pinFlag, int tryFlag, int remainCnt, int pinStatus);
        int onOnlineProc(byte[] respCode, byte[] authCode, byte[] authData, byte[] script);
        int onReferProc();
        int onSetParam();
        int onUnknownTLVData(short tag, int len, byte[] value);
        void onVerifyPinOk();
    }

    public class BaseSystemManager
    {
        public void beep() { }

        public string readSN()
        {
            return DeviceSim.Get("serial");
        }

        /// <summary>Terminal information; its first byte is the model code (0x23 for the pad with a display).</summary>
        public byte[] getTermInfo()
        {
            return DeviceSim.Hex(DeviceSim.Get("terminfo") ?? "23");
        }
    }

    public class UIManager
    {
        public void scrCls() { }

        public void scrShowText(string text)
        {
            Console.Error.WriteLine("PAX screen: " + text);
        }
    }

    public class MagManager
    {
        public void magOpen() { }
        public void magReset() { }
        public void magClose() { }

        public bool magSwiped()
        {
            return DeviceSim.Get("card") == "swipe";
        }

        /// <summary>
        /// The tracks as read, null for a track the card lacks; the stand-in has no key store, so
        /// every mode gives the track bytes.
        /// </summary>
        public TrackData magRead(EncryptionMode mode, byte keyIdx)
        {
            if (!magSwiped())
            {
                throw new MagException(0xE0005);
            }
            string track1 = DeviceSim.Get("track1"), track2 = DeviceSim.Get("track2");
            return new TrackData
            {
                track1 = track1 == null ? null : Encoding.ASCII.GetBytes(track1),
                track2 = track2 == null ? null : Encoding.ASCII.GetBytes(track2)
            };
        }
    }

    public class IccManager
    {
        public bool iccDetect(byte slot)
        {
            return DeviceSim.Get("card") == "chip";
        }

        public void iccInit(byte slot)
        {
            if (!iccDetect(slot))
            {
                throw new InvalidOperationException("no card in slot " + slot);
            }
        }
    }

    public class PedManager
    {
        private int turn;

        public void pedWriteKey(byte keyIdx, byte[] key)
        {
            if (key.Length != 16 && key.Length != 24)
            {
                throw new PedException(-65817);
            }
        }

        public byte[] pedGetPinBlock(byte keyIdx, string expPinLen, byte[] pan, byte mode, int timeoutMs)
        {
            return DeviceSim.Hex(DeviceSim.PinBlock(turn++));
        }
    }

    public class PiccManager
    {
        public class PiccCardInfo
        {
        }
    }

    public class EmvManager
    {
        private EmvCallbackHandler handler;
        private readonly List<string> aids = new List<string>();
        private EMV_PARAM param = new EMV_PARAM();
        private readonly Dictionary<int, byte[]> terminalTags = new Dictionary<int, byte[]>();

        public void setCallbackHandler(EmvCallbackHandler callbackHandler)
        {
            handler = callbackHandler;
        }

        public void delAllApp()
        {
            aids.Clear();
        }

        public void addApp(EMV_APPLIST app)
        {
            aids.Add(DeviceSim.ToHex(app.AID.Take(app.AidLen).ToArray()));
        }

        public EMV_PARAM getParameter()
        {
            return param;
        }

        public void setParameter(EMV_PARAM value)
        {
            param = value;
            terminalTags[0x9F1A] = value.CountryCode;
            terminalTags[0x5F2A] = value.TransCurrCode;
            terminalTags[0x9F35] = new[] { value.TerminalType };
            terminalTags[0x9C] = new[] { value.TransType };
            terminalTags[0x9F33] = value.Capability;
            terminalTags[0x9F40] = value.ExCapability;
        }

        /// <summary>Selects the card's application (tag 4F) when the terminal's list holds it; -1 otherwise.</summary>
        public int appSelect(int slot, int transNo, int mode)
        {
            byte[] aid;
            if (!DeviceSim.CardTags().TryGetValue(0x4F, out aid) || !aids.Contains(DeviceSim.ToHex(aid)))
            {
                return -1;
            }
            terminalTags[0x9F06] = aid;
            return 0;
        }

        /// <summary>Reads the card's records; the amount its options ask for comes from the handler.</summary>
        public void readAppData()
        {
            string[] amts = new string[2];
            handler.onInputAmount(amts);
            terminalTags[0x9F02] = DeviceSim.Hex((amts[0] ?? "0").PadLeft(12, '0'));
            terminalTags[0x9F03] = DeviceSim.Hex((amts[1] ?? "0").PadLeft(12, '0'));
        }

        public int cardAuth()
        {
            return 0;
        }

        /// <summary>Stamps the terminal's transaction tags: the date and the unpredictable number.</summary>
        public int[] startTrans(int amount, int other)
        {
            terminalTags[0x9A] = DeviceSim.Hex(DateTime.Now.ToString("yyMMdd"));
            terminalTags[0x9F37] = Guid.NewGuid().ToByteArray().Take(4).ToArray();
            return new[] { 0, 0 };
        }

        public TlvData getTLVData(int tag, EncryptionMode mode, byte keyIdx)
        {
            byte[] value;
            if (!terminalTags.TryGetValue(tag, out value))
            {
                DeviceSim.CardTags().TryGetValue(tag, out value);
            }
            return new TlvData { data = value };
        }

        public void setTLVData(int tag, byte[] value)
        {
            terminalTags[tag] = value;
        }
    }
}
