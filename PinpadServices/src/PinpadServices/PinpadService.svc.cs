namespace PinpadServices
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Runtime.InteropServices;
    using com.pax.mposapi;
    using System.Linq;
    using MposApi = com.pax.mposapi;

    public partial class PinpadService : IPinpadService
    {
        /// <summary>
        /// IV for GUID generation
        /// </summary>
        private byte[] IV = new byte[16];

        /// <summary>
        /// SVC_GUID_BUFF is the paired device GUID 256 bit binary devcription
        /// </summary>
        private string GUID_buff = string.Empty;

        /// <summary>
        /// The guid_filetime
        /// </summary>
        private string guid_filetime = (DateTime.Now).ToString("yyyy/MM/dd");

        /// <summary>
        /// The muid_buff
        /// </summary>
        private string MUID_buff = string.Empty;

        /// <summary>
        /// Key for MUID generation
        /// </summary>
        private string guid_key = "REPLACE_WITH_GUID_KEY";

        /// <summary>
        /// Initialization of services class
        /// </summary>                
        private AesEncDec aes = new AesEncDec();

        /// <summary>
        /// Declare an instance of BaseSystemManager class
        /// </summary>
        private BaseSystemManager baseSystem = new BaseSystemManager();

        /// <summary>
        /// Declare an instance of UIManager class
        /// </summary>
        private UIManager ui = new UIManager();

        /// <summary>
        ///  Declare an instance of MagManager class
        /// </summary>
        private MagManager mag = new MagManager();

        /// <summary>
        /// Declare an instance of IccManager class
        /// </summary>
        private IccManager icc = new IccManager();

        /// <summary>
        /// Declare an instance of PedManager class
        /// </summary>
        private PedManager ped = new PedManager();

        /// <summary>
        /// Declare an instance of PiccCardInfo class
        /// </summary>
        private PiccManager.PiccCardInfo PiccCardInfo = new PiccManager.PiccCardInfo();

        /// <summary>
        /// Declare an instance of EmvManager class
        /// </summary>
        private EmvManager emv = new EmvManager();

        /// <summary>
        /// NOTE: default value is -1;
        /// </summary>
        private int lKeyPressed = -1;

        /// <summary>
        /// Stan current range
        /// </summary>
        private string STAN_CURRENT_RANGE = "1";

        /// <summary>
        /// Logger of the service
        /// </summary>        
        public static log4net.ILog Logg = log4net.LogManager.GetLogger(typeof(PinpadService));

        /// <summary>
        /// Weather to use casback function for not
        /// </summary>
        public static bool needCashback = false;

        /// <summary>
        /// Chekc for first time application
        /// </summary>
        private bool isFirstTime = true;

        /// <summary>
        /// Application selection called or not
        /// </summary>
        private static bool isAppSelectionCalled = false;

        /// <summary>
        /// Chip Data e1 e1 e2 chip data
        /// </summary>        
        private string mChipData = "";        

        /// <summary>
        /// Cards list to be selecting in EMV same as tag 0x9f06 size and values maximum of 16 length
        /// </summary>        
        public static string mCardsList = "A0000005241010~rupay|A0000000031010~visa|A0000000041010~master|A0000000049999~mastercard|A0000001523010~diners|A0000000043060~maestro";

        /// <summary>
        /// AID version which should be included with AID Cards list
        /// </summary>       
        public static string mAIDVersion = "A0000005241010~0064|A0000001523010~0001|A0000000031010~008C|A0000000031010~008D|A0000000031010~0096|A0000000041010~0002|A0000000043060~0002";

        /// <summary>
        /// Set TerminalType property
        /// </summary>        
        private string TerminalType = "11";

        /// <summary>
        /// EMV application selection parameters in callback function
        /// </summary>        
        public static string floorLimit = "000000";

         /// <summary>
        /// Gets or sets the threshold value for EMV
        /// </summary>        
        public static string threshold = "00000";

        /// <summary>
        /// Set TransType property
        /// </summary>        
        private string TransType = "01";

        /// <summary>
        /// Set TransType property
        /// </summary>        
        private string TransTypeCD = "21";

        /// <summary>
        /// Transaction type in emv
        /// </summary>        
        private string TransTypeBE = "31";

        /// <summary>
        /// Set TerminalCapability property
        /// </summary>       
        private string TerminalCapability = "604000";

        /// <summary>
        /// Set ExtendedTerminalCapability property
        /// </summary>        
        private string ExtendedTerminalCapability = "880080F000";

        /// <summary>
        /// Declare an instance of Logger class
        /// </summary>        
        private Logger log = new Logger();

        /// <summary>
        /// Set CountryCode property
        /// </summary>        
        private string CountryCode = "0356";

        /// <summary>
        /// Set CurrencyCode property
        /// </summary>        
        private string CurrencyCode = "0356";
        
        /// <summary>
        /// For SMAC insert for Andriod
        /// </summary>        
        private byte TDK_IDX = 3;

        /// <summary>
        /// Declare an instance of AF_S class
        /// </summary>
        private AF_S af_s = new AF_S();

        /// <summary>
        /// Validation of hexadecimal input
        /// </summary>
        private Regex validate = new Regex("^[a-fA-F0-9\\s]+$");

        /// <summary>
        /// Return value of the candidate application selection
        /// </summary>        
        private static int returnVal = -1;

        /// <summary>
        /// Class for EmvCallbackHandler
        /// </summary>
        public class Pax_emv : EmvCallbackHandler
        {
            /// <summary>
            /// OnCandCount
            /// </summary>
            private int onCandCount;

            #region EmvCallbackHandler

            /// <summary>
            /// onWaitAppSel
            /// </summary>
            /// <param name="tryCnt">The try count</param>
            /// <param name="appNum">The apps</param>
            /// <param name="apps">The apps</param>
            /// <returns></returns>
            public int onWaitAppSel(int tryCnt, int appNum, MposApi.model.EMV_APPLIST[] apps)
            {
                // Returns 0 straight away, so no cardholder choice is offered here. Selection is
                // driven by onCandAppSel.
                Logg.Info("OnWaitAppSelection");
                return 0;
            }

            /// <summary>
            /// onInputAmount
            /// </summary>
            /// <param name="amts">Amount</param>
            /// <returns></returns>
            public int onInputAmount(string[] amts)
            {
                Logg.Info("EmvCallbackHandler : INFO : OnInputAmount");
                // A non-null second slot is taken as the kernel asking for a cashback or other
                // amount. This sets the shared static flag, which every instance sees.
                needCashback = amts[1] != null;
                // amnt is not declared in this class body. Whatever it holds goes to the kernel as
                // the authorised amount string.
                amts[0] = amnt;
                Logg.Debug("EmvCallbackHandler : INFO : AMOUNT :" + amnt);
                if (needCashback)
                {
                    // The other amount is always answered as "0", so cashback is requested but
                    // never given a value.
                    uint Amount = 0;
                    amts[1] = Convert.ToString(Amount);
                }

                return 0;
            }

            /// <summary>
            /// onAdviceProc
            /// </summary>
            public void onAdviceProc()
            { }

            /// <summary>
            /// onCandAppSel
            /// </summary>
            /// <param name="arg0">int</param>
            /// <param name="arg1">int</param>
            /// <param name="arg2">int</param>
            /// <returns></returns>
            public int onCandAppSel(int arg0, int arg1, MposApi.model.EMV_CANDLIST[] arg2)
            {
                // Keeps the candidate list that the kernel offered. mEMV_CANDLIST is not declared
                // in this class body.
                mEMV_CANDLIST = arg2;
                onCandCount++;
                Logg.Debug(">>>>> onCandAppSel arg0=" + arg0 + " arg1=" + arg1 + " onCandCount=" + onCandCount);

                // The first call ever returns 0, which picks the first candidate, and sets a
                // static flag that nothing here clears. Later calls return 1 (the second
                // candidate) when there are at least two candidates. With arg1 of 1 or less they
                // fall back to 0.
                if (isAppSelectionCalled)
                {
                    returnVal = 1;
                    if (returnVal >= arg1)
                    {
                        returnVal = 0;
                    }
                }
                else
                {
                    returnVal = 0;
                    isAppSelectionCalled = true;
                }
                Logg.Debug(">>>>>1 returnVal=" + returnVal);
                return returnVal;

            }

            /// <summary>
            /// onCertVerify
            /// </summary>
            /// <returns></returns>
            public int onCertVerify()
            {
                // The remaining callbacks all return 0. The kernel is told each step succeeded,
                // and no PIN, online or referral work happens in them.
                return 0;
            }

            /// <summary>
            /// onGetHolderPwd
            /// </summary>
            /// <param name="pinFlag">Pin Flag</param>
            /// <param name="tryFlag">Try Flag</param>
            /// <param name="remainCnt">Remaining Count</param>
            /// <param name="pinStatus">Pin Status</param>
            /// <returns></returns>
            public int onGetHolderPwd(int pinFlag, int tryFlag, int remainCnt, int pinStatus)
            {
                return 0;
            }

            /// <summary>
            /// onOnlineProc
            /// </summary>
            /// <param name="respCode">Response Code</param>
            /// <param name="authCode">Authoriazation Code</param>
            /// <param name="authData">Authoriazation Data</param>
            /// <param name="script">Script</param>
            /// <returns></returns>
            public int onOnlineProc(byte[] respCode, byte[] authCode, byte[] authData, byte[] script)
            {
                return 0;
            }

            /// <summary>
            /// onReferProc
            /// </summary>
            /// <returns></returns>
            public int onReferProc()
            {
                return 0;
            }

            /// <summary>
            /// onSetParam
            /// </summary>
            /// <returns></returns>
            public int onSetParam()
            {
                return 0;
            }

            /// <summary>
            /// onUnknownTLVData
            /// </summary>
            /// <param name="tag">Tag</param>
            /// <param name="len">Length</param>
            /// <param name="value">Value</param>
            /// <returns></returns>
            public int onUnknownTLVData(Int16 tag, int len, byte[] value)
            {
                return 0;
            }
            #endregion

            /// <summary>
            /// Declare an instance of Logger class
            /// </summary>        
            private Logger log = new Logger();

            /// <summary>
            /// Declare an instance of BaseSystemManager class
            /// </summary>        
            private BaseSystemManager baseSystem = new BaseSystemManager();

            /// <summary>
            /// Declare an instance of UIManager class
            /// </summary>        
            private UIManager ui = new UIManager();

            /// <summary>
            /// Declare an instance of PinpadService class
            /// </summary>        
            private PinpadService ps = new PinpadService();

            /// <summary>
            /// Declare an instance of EmvManager class
            /// </summary>        
            private EmvManager emv = new EmvManager(); //added for manager instance                   

            /// <summary>
            ///  Verify Pin onVerifyPinOk
            /// </summary>
            public void onVerifyPinOk()
            {
            }
        }
        #region MGA
        /// <summary>
        /// Sequential layout that mirrors a native card record. Every field is a byte or a byte
        /// array, so no padding is added even without Pack = 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CARD_TYPE_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] cardtNumber;  //Card number and the end of number is 0xF , for BCD way
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] cardHolderName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] expiryDate; /* Expiry date - YYYYMM */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] serviceCode;
        };

        /// <summary>
        /// Pack = 1 keeps the layout byte-exact: one length byte followed by up to 16 AID bytes, 17
        /// bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        public struct EMVAIDLIST
        {
            /// <summary>
            /// Gives how many of the 16 AID bytes are used. The rest of the array is filler.
            /// </summary>
            public Byte AID_Length;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] AID;
        }

        /// <summary>
        /// Pack = 1 gives an exact 87-byte layout: 1+16+1+1+20+1+20+2+4+4+1+1+5+5+5. Adding,
        /// removing or resizing a field shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EMVAIDPARAMS
        {
            public byte AID_Length;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] AID;

            public byte bAppSelIndicator;

            public byte DefaultDDOLLen;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] DefaultDDOL;

            public byte DefaultTDOLLen;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] DefaultTDOL;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] TerminalApplVersion;

            /// <summary>
            /// The floor limit and threshold are 4 raw bytes here. emvPreProc instead passes them
            /// to the kernel as ints parsed from decimal strings.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] TerminalFloorLimit;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] ThresholdValue;

            public byte TargetPercentage;

            public byte MaxTargetPercentage;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] TAC_Denial;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] TAC_Online;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] TAC_Default;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EMVCAPKLIST
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] RID;

            public byte CA_PKIndex;
        }

        /// <summary>
        /// Packed to 283 bytes: 5+1+1+1+248+1+3+3+20. The modulus array is fixed at 248 bytes
        /// whatever the real key length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EMVCAPUBLICKEY
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] RID;

            public byte CA_PKIndex;

            public byte CA_HashAlgoIndicator;

            public byte CA_PKAlgoIndicator;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 248)]
            public byte[] CAPKModulus;

            /// <summary>
            /// Says how many of the 3 exponent bytes are meaningful.
            /// </summary>
            public byte LengthOfCAPKExponent;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] CAPKExponent;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] CAPKExpDate;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
            public byte[] ChecksumHash;
        }

        /// <summary>
        /// Packed to 20 bytes: the RID, the key index, a 3-byte serial, a length byte and up to 10
        /// bytes of extra data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EMVCRL
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] RID;

            public byte CA_PKIndex;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] SerialNo;

            public byte AdditionalDataLen;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] AdditionalData;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct EMVCRLLIST
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] RID;

            public byte CA_PKIndex;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] SerialNo;
        }
        #endregion

        /// <summary>
        /// Get Chip Data e1 e1 e2 chip data
        /// </summary>
        /// <param name="emvData"> EmvData</param>
        /// <returns></returns>
        private string frameChipData(EMVData emvData)
        {
            // Builds the chip data block as a hex string of tag, length and value entries, in a
            // fixed order. Each length is the value's byte count (hex chars / 2) written as
            // uppercase hex and left-padded to two chars. For example, a 12-char amount
            // "000000001000" gives "9F0206000000001000", and a 16-byte AID gives length "10".
            mChipData = "";
            // Every getter must return an even-length hex string that is not null. An odd length
            // would be cut down by the integer division, and null throws.
            mChipData = "9F02" + (emvData.getAmountAuthorized().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getAmountAuthorized();
            mChipData += "9F03" + (emvData.getAmountOther().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getAmountOther();
            mChipData += "9F26" + (emvData.getApplnCryptogram().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getApplnCryptogram();
            mChipData += "9F06" + (emvData.getApplicationIdentifier().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getApplicationIdentifier();
            mChipData += "82" + (emvData.getApplicationInterchangeProfile().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getApplicationInterchangeProfile();
            mChipData += "9F36" + (emvData.getApplicationTransactionCounter().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getApplicationTransactionCounter();
            mChipData += "9F07" + (emvData.getApplicationUsageControl().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getApplicationUsageControl();
            mChipData += "9F27" + (emvData.getCryptogramInformationData().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getCryptogramInformationData();
            mChipData += "9F34" + (emvData.getCVMResults().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getCVMResults();
            mChipData += "84" + (emvData.getDedicatedFileName().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getDedicatedFileName();
            mChipData += "9F1E" + (emvData.getInterfaceDeviceSerial().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getInterfaceDeviceSerial();
            mChipData += "9F10" + (emvData.getIssuerApplicationData().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getIssuerApplicationData();
            mChipData += "9F09" + (emvData.getTerminalApplicationVersionNumber().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTerminalApplicationVersionNumber();
            mChipData += "9F33" + (emvData.getTerminalCapabilities().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTerminalCapabilities();
            mChipData += "9F1A" + (emvData.getTerminalCountryCode().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTerminalCountryCode();
            mChipData += "9F35" + (emvData.getTerminalType().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTerminalType();
            mChipData += "95" + (emvData.getTerminalVerificationResults().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTerminalVerificationResults();
            mChipData += "5F2A" + (emvData.getTransactionCurrencyCode().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTransactionCurrencyCode();
            // The date is sent as the kernel returned it: 3 BCD bytes, 6 hex chars.
            mChipData += "9A" + (emvData.getTransactionDate().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTransactionDate();
            mChipData += "9F41" + (emvData.getTransactionseqCounter().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTransactionseqCounter();
            mChipData += "9C" + (emvData.getTransactionType().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getTransactionType();
            mChipData += "9F37" + (emvData.getRandomNumber().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getRandomNumber();
            // The PAN sequence number (5F34) is collected by getTLVDataValues but is not placed in
            // this block.
            mChipData += "4F" + (emvData.getICCApplicationID().Length / 2).ToString("X").PadLeft(2, '0') + emvData.getICCApplicationID();
            return mChipData;
        }

        /// <summary>
        /// Get TLV Data Values
        /// </summary>
        /// <returns></returns>
        private EMVData getTLVDataValues()
        {
            Logg.Info("getTLVDataValues:  INFO : Entered");

            // Each value is turned into uppercase hex with no separators, for example 12-34
            // becomes "1234".
            string strParm = null;
            EMVData mTlvData = new EMVData();
            byte[] by;

            // Amount, Authorized (Numeric)#Getting Amount Authorization
            // Only numeric field | Length - 2 | b64 : 9F02
            by = emv.getTLVData(0x9F02, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            // Only the 5F34 read below is guarded. If any other tag comes back null,
            // BitConverter.ToString throws ArgumentNullException and the whole method fails.
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setAmountAuthorized(strParm);

            // Amount, Other (Numeric)
            // Only numeric field | Length - 2 | b64 : 9F03
            mTlvData.setAmountOther("000000000000");

            // Application Cryptogram
            // variable length field | b64 : 9F26
            by = emv.getTLVData(0x9F26, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setApplnCryptogram(strParm);

            // Application AID
            // variable length field | b64 : 9F06
            by = emv.getTLVData(0x9F06, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            strParm.ToUpper();
            mTlvData.setApplicationIdentifier(strParm);

            // Application Interchange Profile
            // Length - 2 | b64 : 82
            by = emv.getTLVData(0x82, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setApplicationInterchangeProfile(strParm);

            // Application Transactions counter
            // b64 : 9F36
            by = emv.getTLVData(0x9F36, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setApplicationTransactionCounter(strParm);

            // Application usage control
            // b64 : 9F07
            by = emv.getTLVData(0x9F07, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setApplicationUsageControl(strParm);

            // Cryptogram Information Data
            // variable length field | b64 : 9F27 #Getting Cryptogram Information Data
            by = emv.getTLVData(0x9F27, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setCryptogramInformationData(strParm);

            // CVM List
            // 8E
            by = emv.getTLVData(0x8E, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");

            // CVM Result
            // variable length field | b64 : 9F34
            by = emv.getTLVData(0x9F34, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setCVMResults(strParm);

            // DF Name
            // 84
            by = emv.getTLVData(0x84, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setDedicatedFileName(strParm);

            // Interface Device Serial No
            // variable length field | b64 : 9F1E
            by = emv.getTLVData(0x9F1E, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setInterfaceDeviceSerial(strParm);

            //Issuer Application data
            // variable length field | tag : 9F10
            by = emv.getTLVData(0x9F10, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setIssuerApplicationData(strParm);

            // Terminal Application Version Number
            // b64 : 9F09 
            by = emv.getTLVData(0x9F09, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTerminalApplicationVersionNumber(strParm);

            // Terminal Capabilities
            // Length - 3 | b64 : 9F33
            by = emv.getTLVData(0x9F33, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTerminalCapabilities(strParm);

            // Terminal_Country_Code
            // Only numeric field | Length - 2 | Enddigit length : 1 | b64 : 9F1A
            by = emv.getTLVData(0x9F1A, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTerminalCountryCode(strParm);

            // Terminal Type
            // Length - 1 | b64 : 9F35
            by = emv.getTLVData(0x9F35, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTerminalType(strParm);

            // Transaction Currency Code
            // Length - 3 | b64 : 5F2A
            by = emv.getTLVData(0x5F2A, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTransactionCurrencyCode(strParm);

            // Transaction_Date
            // Only numeric field | Length - 3 | Enddigit length : 1 | b64 : 9A
            by = emv.getTLVData(0x9A, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTransactionDate(strParm);

            // Transaction Seq Counter
            // Only numeric field | Length - 4 | Enddigit length : 1 | b64 : 9F41
            by = emv.getTLVData(0x9F41, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTransactionseqCounter(strParm);

            // Transaction Type
            // Length - 1 | b64 : 9C
            by = emv.getTLVData(0x9C, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTransactionType(strParm);

            //Unpredictable Number
            // Only numeric field | Length - 4 | Enddigit length : 1 | b64 : 9F37
            by = emv.getTLVData(0x9F37, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setRandomNumber(strParm);

            //ICC Application ID
            // variable length field | tag : 4F
            by = emv.getTLVData(0x4F, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setICCApplicationID(strParm);

            // The PAN sequence number may be absent from the card. Both null data and any
            // exception give the default "00", so frame building can continue.
            try
            {
                // Application PAN sequence number
                // Length - 1 | b64 : 5F34
                by = emv.getTLVData(0x5F34, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
                if (by != null)
                {
                    strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
                    mTlvData.setApplicationPANsequencenumber(strParm);
                }
                else
                {
                    mTlvData.setApplicationPANsequencenumber("00");
                }
            }
            catch (InvalidOperationException g)
            {
                Logg.Info(g.Message);
                mTlvData.setApplicationPANsequencenumber("00");
            }
            catch (ArgumentException g1)
            {
                Logg.Info(g1.Message);
                mTlvData.setApplicationPANsequencenumber("00");
            }
            catch (System.IO.IOException g2)
            {
                Logg.Info(g2.Message);
                mTlvData.setApplicationPANsequencenumber("00");
            }
            catch (SystemException g3)
            {
                Logg.Info(g3.Message);
                mTlvData.setApplicationPANsequencenumber("00");
            }
            catch (Exception g4)
            {
                Logg.Info(g4.Message);
                mTlvData.setApplicationPANsequencenumber("00");
            }

            // TVR
            by = emv.getTLVData(0x95, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x00).data;
            strParm = BitConverter.ToString(by, 0, by.Length).Replace("-", "");
            mTlvData.setTerminalVerificationResults(strParm);

            return mTlvData;
        }

        /// <summary>
        /// LRC
        /// </summary>
        /// <param name="dataToCalculate">dataToCalculate</param>
        /// <returns></returns>
        private string ucGetLRC(string dataToCalculate)
        {
            // Sums the ASCII byte values and keeps the low 8 bits, as two uppercase hex digits.
            // For example "AB" gives 65+66 = 131 = 0x83, so the result is "83". An empty string
            // gives "00".
            byte[] arrBytes = Encoding.ASCII.GetBytes(dataToCalculate);
            int nLRC = 0;      
            // loop thru the buff and add up all the byte values            
            foreach (byte bData in arrBytes)
            {
                nLRC += bData;
            }
            nLRC = 255 & nLRC;
            return nLRC.ToString("X2");
        }

        /// <summary>
        /// Check LRC
        /// </summary>
        /// <param name="response">LRC response</param>
        /// <returns></returns> 
        public string checkLRC(string response)
        {
            string calculateLRC = null;
            // Compares the last two characters of the response with the two-character sum. The
            // sum is taken from index 2 and leaves out the last 3 characters as well as the first
            // 2. The response must be at least 5 chars long, or Substring throws.
            string hostLRC = response.Substring(response.Length - 2, 2);
            calculateLRC = ucGetLRC(response.Substring(2, response.Length - 5));
            if (hostLRC != calculateLRC)
            {
                return "0";
            }
            return "1";
            
        }

        #region op_gac
        /// <summary>
        /// To detect EMV Card available
        /// </summary>
        /// <returns>status</returns>
        private bool emvDetect()
        {
            // Slot 0 is the contact chip reader.
            bool status = icc.iccDetect(0);
            Logg.Debug("is EMV detected ? " + status);
            return status;
        }

        /// <summary>
        /// Pre procedures of emv process
        /// </summary>
        /// <param name="emvCallbackHandler">EmvCallbackHandler instance</param>
        /// <param name="txnType">transaction type</param>
        public void emvPreProc(EmvCallbackHandler emvCallbackHandler, string txnType)
        {
            Logg.Info("emvPreProc   : INFO  :  Entered ##########");
            // The handler must be set before anything else here, because later kernel steps call
            // back into it.
            emv.setCallbackHandler(emvCallbackHandler);
            // Clears every AID first, so the list is rebuilt from mCardsList on each call and
            // repeated calls do not pile up entries.
            emv.delAllApp();
            // The list is only loaded when it holds a '|'. A single AID with no separator is
            // skipped and leaves the kernel with no applications.
            if (mCardsList != null && mCardsList.Length > 0 && mCardsList.Contains("|"))
            {
                foreach (string AIDS in mCardsList.Split('|'))
                {
                    // Each entry is "AIDHEX~name". An entry with no '~' throws IndexOutOfRange on
                    // aidcard[1].
                    string[] aidcard = AIDS.Split('~');
                    MposApi.model.EMV_APPLIST app = new MposApi.model.EMV_APPLIST();

                    byte[] appName = Encoding.ASCII.GetBytes(aidcard[1]);
                    Array.Copy(appName, 0, app.AppName, 0, appName.Length);

                    byte[] aid = StringToByteArray(aidcard[0]);
                    Array.Copy(aid, 0, app.AID, 0, aid.Length);

                    // The AID byte count is worked out as a decimal string and then parsed back.
                    // For example, 14 hex chars give "07", which gives 7.
                    string hexVauleLen = Convert.ToString(aidcard[0].Length / 2).PadLeft(2, '0');
                    app.AidLen = Convert.ToByte(hexVauleLen);

                    // These are parsed as plain decimal integers, so "000000" gives 0. Any
                    // non-digit text throws FormatException.
                    app.FloorLimit = Convert.ToInt32(floorLimit);
                    app.Threshold = Convert.ToInt32(threshold);

                    // Default and online TACs are all ones, and the denial TAC sets a single bit,
                    // 0x10 in byte 2.
                    byte[] tac = new byte[5] { 0xff, 0xff, 0xff, 0xff, 0xff };
                    Array.Copy(tac, 0, app.TACDefault, 0, tac.Length);

                    byte[] tac_den = new byte[5] { 0x00, 0x10, 0x00, 0x00, 0x00 };
                    Array.Copy(tac_den, 0, app.TACDenial, 0, tac_den.Length);

                    byte[] tac_onl = new byte[5] { 0xff, 0xff, 0xff, 0xff, 0xff };
                    Array.Copy(tac_onl, 0, app.TACOnline, 0, tac_onl.Length);

                    // The default DDOL is a length byte of 3 and then tag 9F37 with length 4. It
                    // asks for a 4-byte unpredictable number.
                    byte[] data = new byte[4] { 0x03, 0x9F, 0x37, 0x04 };
                    Array.Copy(data, 0, app.dDOL, 0, data.Length);
                    emv.addApp(app);
                }
            }
            MposApi.model.EMV_PARAM param = emv.getParameter();
            // "0356" gives the two bytes 03 56. The code needs at least 2 bytes here, so both
            // codes must stay 4 hex digits.
            byte[] cc = StringToByteArray(CountryCode);
            byte[] tc = StringToByteArray(CurrencyCode);
            Array.Copy(cc, 0, param.CountryCode, 0, 2);
            Array.Copy(tc, 0, param.TransCurrCode, 0, 2);
            // Only the first byte is used, so "11" gives 0x11.
            param.TerminalType = StringToByteArray(TerminalType)[0];
            param.SurportPSESel = 1;
            // The order sets the priority. Cash deposit wins over balance enquiry, which wins over
            // withdrawal. txnType is used only when none of the three flags is set.
            if (isCashDeposit)
            {
                param.TransType = StringToByteArray(TransTypeCD)[0];
            }
            else if (isBalanceEnquiry)
            {
                param.TransType = StringToByteArray(TransTypeBE)[0];
            }
            else if (isCashWdl)
            {
                // Withdrawal takes its type from TransType, which is "01", not from txnType.
                param.TransType = StringToByteArray(TransType)[0];
            }
            else
            {
                param.TransType = StringToByteArray(txnType)[0];
            }

            // The whole arrays are copied, 3 and 5 bytes, so the capability strings must not be
            // longer than the kernel's buffers.
            byte[] tCapa = StringToByteArray(TerminalCapability);
            Array.Copy(tCapa, 0, param.Capability, 0, tCapa.Length);
            byte[] tECapa = StringToByteArray(ExtendedTerminalCapability);
            Array.Copy(tECapa, 0, param.ExCapability, 0, tECapa.Length);

            emv.setParameter(param);
        }

        /// <summary>
        /// The input must have an even length. With an odd length the last Substring(x, 2) runs
        /// past the end and throws. Each pair is read as base 16, so "9F37" gives 9F 37.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Process EMV Card
        /// </summary>
        /// <returns>EMVData</returns>
        private EMVData emvProc()
        {
            Logg.Info("emvProc: INFO  Entered ##########");
            int ret;
            EMVData emvData = new EMVData();

            // Application selection must return 0 before any card data is read. Otherwise only the
            // error code is recorded on the result.
            ret = emv.appSelect(0, 1, 0);
            Logg.Debug("emvProc   :  INFO : appselect ret: " + ret);
            if (ret == 0)
            {
                byte[] data;

                // A failed readAppData is only logged. The reads after the try still run and may
                // then throw.
                try
                {
                    Logg.Info("emvProc   :  INFO : Reading readAppData");
                    emv.readAppData();
                    Logg.Info("emvProc   :  INFO :  readAppData success");
                    // 9F12 is the preferred name. It is logged only and not stored.
                    data = emv.getTLVData(0x9F12, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x03).data;
                    if (data != null)
                    {
                        string PreferredName = Encoding.ASCII.GetString(data);
                        Logg.Debug("emvProc   :  INFO :  prefNameString:" + PreferredName);
                    }
                }
                catch (PinpadNotConnected e)
                {
                    Logg.Info(e.StackTrace);
                }
                catch (ArgumentException e2)
                {
                    Logg.Info(e2.StackTrace);
                }
                catch (System.IO.IOException e3)
                {
                    Logg.Info(e3.StackTrace);
                }
                catch (SystemException e4)
                {
                    Logg.Info(e4.StackTrace);
                }
                catch (Exception e5)
                {
                    Logg.Info(e5.StackTrace);
                }

                // 5F20 is the cardholder name and 5A the PAN. The name is optional
                // on a card: when it is missing the name stays null, which the callers refuse.
                data = emv.getTLVData(0x5F20, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x03).data;
                emvData.setCardHolderName(data == null ? null : Encoding.ASCII.GetString(data));
                // The PAN is converted nibble by nibble, so a trailing pad nibble F comes through
                // as the character 'F'.
                emvData.setPan(bcdtostring1(emv.getTLVData(0x5A, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x03).data));
                try
                {
                    // 9F1F is optional, so its absence is only logged.
                    emvData.setDiscretionaryData(Encoding.ASCII.GetString(emv.getTLVData(0x9F1F, MposApi.DataModel.EncryptionMode.NON_ENCRYPT, 0x03).data));
                }

                catch (PinpadNotConnected e)
                {
                    Logg.Info(e.StackTrace);
                }
                catch (ArgumentException e2)
                {
                    Logg.Info(e2.StackTrace);
                }
                catch (System.IO.IOException e3)
                {
                    Logg.Info(e3.StackTrace);
                }
                catch (SystemException e4)
                {
                    Logg.Info(e4.StackTrace);
                }
                catch (Exception e5)
                {
                    Logg.Info(e5.StackTrace);
                }
            }
            else
            {
                emvData.getError(ret);
            }
            return emvData;
        }

        /// <summary>
        /// To convert hex to string
        /// </summary>
        /// <param name="bcds">BCD bytes to convert</param>
        /// <returns>converted string</returns>
        public string bcdtostring(byte[] bcds)
        {
            // Reads each byte as two decimal digits, for example {0x12, 0x34} gives 1234. Leading
            // zeros are lost, because the result is an int.
            int acc = 0;

            foreach (byte b in bcds)
            {
                acc *= 100;
                acc += 10 * (b >> 4);
                acc += (b & 0x0F % 16);
            }

            return acc.ToString();
        }

        /// <summary>
        /// To convert Bytes to string
        /// </summary>
        /// <param name="bytes">Bytes to convert</param>
        /// <returns>converted string</returns>
        public static string bcdtostring1(byte[] bytes)
        {
            string bcdString = "";

            for (int i = 0; i < bytes.Length; i++)
            {
                // Turns each nibble into its hex character: 0 to 9 map to '0' to '9', and A to F
                // map to 'A' to 'F'. For example {0x12, 0xAF} gives "12AF". The output is always
                // twice the input length.
                byte bcdUpper = (byte)((bytes[i] & 0xF0) >> 4);
                byte bcdLower = (byte)(bytes[i] & 0x0F);

                if (bcdUpper >= 0x0A && bcdUpper <= 0x0F)
                {
                    bcdUpper -= 0x0A;
                    bcdUpper += 0x41;
                }

                else
                {
                    bcdUpper += 0x30;
                }

                if (bcdLower >= 0x0A && bcdLower <= 0x0F)
                {
                    bcdLower -= 0x0A;
                    bcdLower += 0x41;
                }
                else
                {
                    bcdLower += 0x30;
                }

                bcdString = bcdString + (char)bcdUpper;
                bcdString = bcdString + (char)bcdLower;
            }

            return bcdString;

        }

        /// <summary>
        /// To encode the string
        /// </summary>
        /// <param name="arg">String to encode</param>
        /// <returns></returns>
        public string strToHex(string arg)
        {
            try
            {
                // Hex of the UTF-8 bytes, so "A1" gives "4131". Any exception is logged and null
                // is returned.
                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                return BitConverter.ToString(encoding.GetBytes(arg)).Replace("-", "");
            }
            catch (Exception e)
            {
                Logg.Info(e.StackTrace);
            }
            return null;
        }
        #endregion op_gac

        #region GAC_Bytes
        /// <summary>
        /// To convert string to Bytes
        /// </summary>
        /// <param name="asc">Hexa value to convert</param>
        /// <returns></returns>       
        public static byte[] str2Bcd(String asc)
        {
            int len = asc.Length;
            int mod = len % 2;
            // An odd-length input is left-padded with '0', so "123" is treated as "0123" and gives
            // 01 23.
            if (mod != 0)
            {
                asc = "0" + asc;
                len = asc.Length;
            }
            byte[] abt = new byte[len];
            if (len >= 2)
            {
                len = len / 2;
            }
            byte[] bbt = new byte[len];
            abt = System.Text.Encoding.ASCII.GetBytes(asc);
            for (int i = 0; i < asc.Length / 2; i++)
            {
                int j, k;
                // Letters map to 10 upward, and anything else is taken as a digit by subtracting
                // '0'. No check is made that a character is a hex digit.
                if (abt[2 * i] >= (byte)'a' && abt[2 * i] <= (byte)'z')
                {
                    j = abt[2 * i] - (byte)'a' + 0x0a;
                }
                else if (abt[2 * i] >= (byte)'A' && abt[2 * i] <= (byte)'Z')
                {
                    j = abt[2 * i] - (byte)'A' + 0x0a;
                }
                else
                {
                    j = abt[2 * i] - (byte)'0';
                }
                if (abt[2 * i + 1] >= (byte)'a' && abt[2 * i + 1] <= (byte)'z')
                {
                    k = abt[2 * i + 1] - (byte)'a' + 0x0a;
                }
                else if (abt[2 * i + 1] >= (byte)'A' && abt[2 * i + 1] <= (byte)'Z')
                {
                    k = abt[2 * i + 1] - (byte)'A' + 0x0a;
                }
                else
                {
                    k = abt[2 * i + 1] - (byte)'0';
                }
                byte newByte = (byte)((j << 4) + k);
                bbt[i] = newByte;
            }
            return bbt;
        }
        #endregion GAC_Bytes

        #region op_gac
        /// <summary>
        /// To validate the EMV Card
        /// </summary>
        /// <param name="cardDate">Card Date</param>
        /// <returns>True/ False</returns>
        private bool isCardExpired(string cardDate)
        {
            try
            {
                DateTime dt = default(DateTime);
                dt = DateTime.Now;
                // Both strings are compared as plain text, so cardDate must be in the same yyMMdd
                // form. A card dated today or later counts as not expired.
                string curDate = dt.ToString("yyMMdd");
                if (cardDate.CompareTo(curDate) >= 0)
                {
                    return false;
                }
            }
            catch (PinpadNotConnected )
            {
                Logg.Info("Card Expired");
            }
            catch (ArgumentException)
            {
                Logg.Info("Card Expired");
            }
            catch (System.IO.IOException)
            {
                Logg.Info("Card Expired");
            }
            catch (SystemException)
            {
                Logg.Info("Card Expired");
            }
            catch (Exception)
            {
                Logg.Info("Card Expired");
            }
            return true;
        }

        /// <summary>
        /// To Convert HEX value to Binarya
        /// </summary>
        /// <param name="s">hex value to convert</param>
        /// <returns>converted Binary value</returns>
        public string hex2binary(string s)
        {
            // Each hex char becomes exactly 4 bits, so "A3" gives "10100011". A non-hex char
            // throws FormatException.
            return string.Join(string.Empty, s.Select(c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0')));
        }
        #endregion op_gac

        #region GAC_Bytes
        /// <summary>
        /// To convert hex stirng to bytes
        /// </summary>
        /// <param name="s">Hex stirng</param>
        /// <returns></returns>
        public byte[] hexStringToByteArray(string s)
        {
            // This needs the same input as StringToByteArray: an even-length hex string, or the
            // last pair throws.
            return Enumerable.Range(0, s.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(s.Substring(x, 2), 16))
                             .ToArray();
        }
        #endregion GAC_Bytes

        /// <summary>
        /// Random number generator
        /// </summary>
        private static Random random = new Random();
    }
}
