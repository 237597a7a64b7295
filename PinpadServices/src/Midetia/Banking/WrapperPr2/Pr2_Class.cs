/*
 * Drives a document printer through the native PR2w32.dll. OpenPort opens the port, reads the
 * device configuration the driver returns and applies default print settings. The other methods
 * print text, files and bitmaps, read MICR lines, read and write magnetic stripes, scan to bitmap
 * files or to memory, send raw escape sequences, and manage maintenance counters and the automatic
 * document feeder. The port name and capability flags live in gPort rather than in the instance,
 * and every call passes gPort.Global, so OpenPort must run first; the magnetic methods also depend
 * on the stripe flags it sets. Most methods return the driver's Int16 status, which GetErrorString
 * turns into a name, while a few reduce it to a bool.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;


namespace Midetia.Banking.WrapperPr2
{
    #region PR2 class definition

    /// <summary>
    /// The only per-instance state is IsOpened. The port name, capability flags and in-memory scan
    /// results are read and written through gPort, which is not an instance member, so separate
    /// instances of this class see and change the same values.
    /// </summary>
    public class Pr2_Class
    {
        /******************************************************
ECC Device bit assignment (used with "int_opts" field
of DAT_CONF structure.)
        The device type is the bit position set as follows:

                position                device

                  --                      --
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |----HAS_MICR-----| |       bit position 8
  low byte        | |----HAS_SCANNER--| |       bit position 7
                  | |----HAS_ADF------| |       bit position 4
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
  high byte       | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  | |-----------------| |       not used
                  -- |-----------------| --    not used

 *****************************************************/

        protected internal const int HAS_MAGN = 1;
        /// <summary>
        /// HAS_* values are bit positions counted from 1, not masks. BitIsSet turns position n into
        /// the mask 2^(n-1), so HAS_MICR 8 tests 0x80, HAS_SCANNER 7 tests 0x40, HAS_ADF 4 tests
        /// 0x08 and HAS_MAGN 1 tests 0x01 of DAT_CONF.int_opts.
        /// </summary>
        protected internal const int HAS_SCANNER = 7;
        protected internal const int HAS_MICR = 8;
        protected internal const int HAS_ADF = 4;

        /******************************************************
ECC Device strip reader (used with "strip_type" field
of DAT_CONF structure.)
 *****************************************************/
        protected internal const int MAGNETIC = 0x0001;

        /******************************************************
ECC Device SCANNERS (used with "cheque_devs" field
                of DAT_CONF structure.)
 *****************************************************/
        protected internal const int SCANNER_FRONT = 0x0003;
        protected internal const int SCANNER_REAR = 0x0004;
        protected internal const int SCANNER_FRONT_REAR = 0x0005;

        /******************************************************
ECC Media Direction field of DAT_CONF structure
 *****************************************************/
        protected internal const int VERT160BPI = 1;
        /// <summary>
        /// OpenPort compares DAT_CONF.strip_type with these values. HORIZONTAL (3) counts only
        /// together with the HAS_MAGN bit, while VERT080BPI (2) and VERT160BPI (1) set the vertical
        /// flags directly. VERT080BPI is also sent as the density when a vertical reader is set up.
        /// </summary>
        protected internal const int VERT080BPI = 2;
        protected internal const int HORIZONTAL = 3;

        /******************************************************
ECC Arguments for "TrnStripeMontem" CMC7 function.
 *****************************************************/

        protected internal const int RIGHT = 1;
        protected internal const int LEFT = 2;

        /******************************************************
ECC Printer type field of DAT_CONF structure.
 *****************************************************/
        protected internal const int PR60TYPE = 2;
        /// <summary>
        /// OpenPort turns DAT_CONF.prtype into gPort.PrType. PR2E_PLUS_TYPE (7) becomes "Pr2 Plus"
        /// and PR2TYPE (4) becomes "Pr2"; any other code, including these other types and 0,
        /// becomes "none".
        /// </summary>
        protected internal const int PR2845TYPE = 3;
        protected internal const int PR2TYPE = 4;
        protected internal const int PR6TYPE = 5;
        protected internal const int PR4TYPE = 6;
        protected internal const int PR2E_PLUS_TYPE = 7;
        /// <summary>
        /// ReadMicr does not use these constants. It casts its PR2_MicrFont argument straight to a
        /// byte for MICRFORM.font, so the enum's numeric values are what reach the driver.
        /// </summary>
        internal const int MICR_CMC7ALPHA = 0x00;
        protected internal const int MICR_E13B = 0x01;
        protected internal const int MICR_CMC7NUM = 0x02;

        protected internal const int MAX_PORT_NAME_LEN = 10;
                                                             /******************************************************
                                                             ECC Printer emulation mode for PrtMode function.
                                                              *****************************************************/
        protected internal const int OLIMODE = 0;
        protected internal const int IBMMODE = 1;


        /// <summary>
        /// These are driver resolution codes, not dots per inch. The scan methods send the
        /// PR2_ScanDPI value as ResolutionType, and ScanPlus and ScanPlusWindow map it to the
        /// SCAN_RESOLUTION_* dpi values for coordinate conversion.
        /// </summary>
        protected internal const int SC_RESOLUTION_203 = 1;
        protected internal const int SC_RESOLUTION_200 = 2;
        protected internal const int SC_RESOLUTION_300 = 3;
        protected internal const int SC_RESOLUTION_600 = 4;
        /// <summary>
        /// Every scan method picks SC_AUTOMATIC_EJECT (2) when its AutomaticEject argument is true
        /// and SC_MANUAL_EJECT (1) otherwise.
        /// </summary>
        protected internal const int SC_MANUAL_EJECT = 1;
        protected internal const int SC_AUTOMATIC_EJECT = 2;

        /// <summary>
        /// All scan setups in this class send SC_RED_GREEN (3) for both the front and the rear CIS
        /// type.
        /// </summary>
        protected internal const int SC_RED = 1;
        protected internal const int SC_GREEN = 2;
        protected internal const int SC_RED_GREEN = 3;
        protected internal const int SC_INFRARED = 4;

        /// <summary>
        /// These dpi values turn centimetre coordinates into pixels in ScanPlus and ScanPlusWindow,
        /// so their numeric values have to stay true dpi.
        /// </summary>
        protected internal const int SCAN_RESOLUTION_200 = 200;
        protected internal const int SCAN_RESOLUTION_203 = 203;
        protected internal const int SCAN_RESOLUTION_300 = 300;
        protected internal const int SCAN_RESOLUTION_600 = 600;
        /// <summary>
        /// These are page limits in pixels, used to clamp scan window end coordinates. For example,
        /// 2480 px at 300 dpi is 2480 / 300 * 25.4 = 210 mm, and 1664 px at 200 dpi is about 211.3
        /// mm. The resolution switches apply the 200 dpi limits to 203 dpi as well, so the 203 pair
        /// is not read there.
        /// </summary>
        protected internal const int MAX_PAGE_WIDTH = 1664;
        protected internal const int MAX_PAGE_HEIGHT = 2338;
        protected internal const int MAX_PAGE_WIDTH_200 = 1664;
        protected internal const int MAX_PAGE_HEIGH_200 = 2338;
        protected internal const int MAX_PAGE_WIDTH_203 = 1680;
        protected internal const int MAX_PAGE_HEIGH_203 = 2376;
        protected internal const int MAX_PAGE_WIDTH_300 = 2480;
        protected internal const int MAX_PAGE_HEIGH_300 = 3507;
        protected internal const int MAX_PAGE_WIDTH_600 = 4960;
        protected internal const int MAX_PAGE_HEIGH_600 = 7015;

        /// <summary>
        /// Both full-page scan methods pass SCAN_FULL_WITH_MEASURE as the ScanType argument of
        /// ScanReadFull_Plus.
        /// </summary>
        protected internal const int SCAN_FULL_WITH_MEASURE = 0;
        protected internal const int SCAN_FULL_WITHOUT_MEASURE = 1;

        /// <summary>
        /// ColorOrder is COLOR_ORDER_RGB when 24 bits per pixel is requested and COLOR_ORDER_GRAY
        /// for every other depth; no method here chooses BGR.
        /// </summary>
        protected internal const int COLOR_ORDER_GRAY = 1;
        protected internal const int COLOR_ORDER_RGB = 2;
        protected internal const int COLOR_ORDER_BGR = 3;


        /// <summary>
        /// With FILE the driver is given bitmap file names in the request structure. With MEM, as
        /// in ScanFullMem, the request carries zeroed pointer and length fields and those fields
        /// are read back after the call.
        /// </summary>
        protected internal const int SCAN_OUTPUT_FORMAT_FILE = 1;
        protected internal const int SCAN_OUTPUT_FORMAT_MEM = 0;

        /******************************************************
ECC printer type
 *****************************************************/
        protected internal const int PR50TYPE = 1;

        /******************************************************
ECC Arguments for ScanMode
 *****************************************************/
        protected internal const int SCAN_FULL = 0x0002;

        /******************************************************
ECC Arguments for ScanWin
 *****************************************************/
        protected internal const int SCAN_WINDOWS = 0x0001;

        /******************************************************
ECC Arguments for ScanA4
 *****************************************************/
        protected internal const int SCAN_A4 = 0x0003;

        /******************************************************
ECC  Arguments for printer DOCTYPE
 *****************************************************/
        protected internal const int SINGLEDOC = '@';
        /// <summary>
        /// Document types are character codes held as ints: '@' is 64, 'B' 66, 'D' 68, 'F' 70 and
        /// 'J' 74. The plain OpenPort and SetPrtSet write SINGLEDOC into DAT_FORM.doctype, and the
        /// serial OpenPort writes BOOKH.
        /// </summary>
        protected internal const int MULTIDOC = 'B';
        protected internal const int BOOKV = 'D';
        protected internal const int BOOKH = 'F';
        protected internal const int JRNLROLL = 'J';

        /******************************************************
ECC  Arguments for printer CPI settings
 *****************************************************/
        protected internal const int CPIDFLT = 0;
        /// <summary>
        /// These are driver selector codes, not pitches; for example CPI16_6 is 62, which both
        /// OpenPort overloads store in DAT_FORM.cpi.
        /// </summary>
        protected internal const int CPI05 = 9;
        protected internal const int CPI10 = 60;
        protected internal const int CPI12 = 61;
        protected internal const int CPI15 = 3;
        protected internal const int CPI16_6 = 62;
        protected internal const int CPI17_1 = 6;
        protected internal const int CPIPROP = 1;

        /******************************************************
ECC  Arguments for printer quality mode
 *****************************************************/
        protected internal const int PRT_DRAFT0 = 0;
        /// <summary>
        /// Quality values are driver codes. OpenPort writes 0 (PRT_DRAFT0), and SetQuality and
        /// SetPrtSet cast their PR2_QUALITY argument to a byte.
        /// </summary>
        protected internal const int PRT_HSD = 1;
        protected internal const int PRT_DRAFT2 = 2;
        protected internal const int PRT_NLQ = 3;
        protected internal const int PRT_NLQ2IT = 6;
        protected internal const int PRT_DRAFTIT = 7;
        protected internal const int PRT_OCRB = 9;
        protected internal const int PRT_OCRA = 10;
        protected internal const int PRT_NLQ2 = 14;
        protected internal const int PRT_VHSD = 15;
        protected internal const int PRT_LQ2 = 17;
        protected internal const int PRT_NLQ1IT = 18;
        protected internal const int PRT_LQ2IT = 20;

        protected internal const int MAX_SCAN_WIDTH_MM = 210;


        /// <summary>
        /// Set true only when OpenPort's final PrtSet succeeds, and set false by the constructor,
        /// the finalizer and a successful Close. No other method checks it before calling the
        /// driver.
        /// </summary>
        public bool IsOpened = false;

        /// <summary>
        /// Tests a bit given by its 1-based position in a configuration word, as the HAS_*
        /// constants describe.
        /// </summary>
        private bool BitIsSet(Int64 Value, int Bit)
        {
            // Position 0 or below has no mask and is reported as not set.
            if (Bit > 0)
            {
                // For the positions passed in this class (1, 4, 7 and 8) the base is 2. For
                // example, Bit 8 gives Math.Pow(2, 7) = 128, and Value 0x0090 & 128 = 128 > 0, so
                // the result is true; Value 0x0010 gives 0 and false.
                if ((((Int64)Math.Pow((Bit == SINGLEDOC) ? -2 : 2, Bit - 1)) & Value) > 0) { return true; }
            }
            return false;
        }
        /******************* PR2 DLL ROUTINES ***********************/
        #region DLL declaration
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 DrvOpen([MarshalAs(UnmanagedType.LPStr)] string Port, ref SETUPPRT PrinterPortConf, ref DAT_CONF OpenDataConf);

        /// <summary>
        /// Every import binds PR2w32.dll, passes the port name as an ANSI string and returns an
        /// Int16 status that callers compare with PR2_ErrorCode.PR_OK. DrvOpenSilent takes the same
        /// arguments as DrvOpen and is chosen by OpenPort when its Reset argument is false.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 DrvOpenSilent([MarshalAs(UnmanagedType.LPStr)] string Port, ref SETUPPRT PrinterPortConf, ref DAT_CONF OpenDataConf);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 DrvClose([MarshalAs(UnmanagedType.LPStr)] string Port);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 DrvReset([MarshalAs(UnmanagedType.LPStr)] string Port);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtGetstatus([MarshalAs(UnmanagedType.LPStr)] string Port, ref BUFREAD Data);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtGetRelease([MarshalAs(UnmanagedType.LPStr)] string Port, ref _FIRMWAREID firmware);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtSet([MarshalAs(UnmanagedType.LPStr)] string Port, ref DAT_FORM PrinterSettingConf);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 DrvGetUSBPortsList(ref string ppStrArray, Int16 size, ref Int16 NumUsbPorts);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MicrSet([MarshalAs(UnmanagedType.LPStr)] string Port, ref MICRFORM MicrSetParameter);

        /// <summary>
        /// The StringBuilder is marshalled as a writable ANSI buffer. Length is passed by
        /// reference, so ReadMicr offers its buffer capacity and the driver can change the value.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MicrRead([MarshalAs(UnmanagedType.LPStr)] string Port,
                                            System.Text.StringBuilder MicrData,
                                            ref ushort Length);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MagnSetH([MarshalAs(UnmanagedType.LPStr)] string Port, ref MAGNETICFORMH MagnSetParameter);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MagnSetV([MarshalAs(UnmanagedType.LPStr)] string Port, ref MAGNETICFORMV MagnSetParameter);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MagnRead([MarshalAs(UnmanagedType.LPStr)] string Port,
                                            System.Text.StringBuilder
                                            MagneticData,
                                            ref ushort Length);

        /// <summary>
        /// The string and its length are passed separately; WriteMagnetic takes the length from the
        /// managed string's character count.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MagnWrite([MarshalAs(UnmanagedType.LPStr)] string Port,
                                                          [MarshalAs(UnmanagedType.LPStr)] string MagneticData,
                                                          ushort Length);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 ScanSet_Plus([MarshalAs(UnmanagedType.LPStr)] string Port, ref SCAN_SET_PLUS ScanSetProperty_Plus);

        /// <summary>
        /// The structure is passed by reference in both directions, which is how ScanFullMem gets
        /// the image pointers and lengths back after a memory scan.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 ScanReadFull_Plus([MarshalAs(UnmanagedType.LPStr)] string Port,
                                                    ref SCANNER_FULL_PLUS m_ScanFullPlus,
                                                    Int16 ScanType,
                                                    Int16 OutputFormat);

        /// <summary>
        /// This class calls it with window number 1 and flag 0 for a single side, and with window
        /// number 2 for both sides: flag 1 for the front and then flag 0 for the rear.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 ScanRead_Plus([MarshalAs(UnmanagedType.LPStr)] string Port,
                                                ref SCANNER_PLUS m_ScanPlus,
                                                ref SCANNER_BMP_PLUS m_ScanBmpPlus,
                                                Int16 WndNumber,
                                                Int16 OutputFormat,
                                                int lFlag);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtInput([MarshalAs(UnmanagedType.LPStr)] string Port, int Front);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtOutput([MarshalAs(UnmanagedType.LPStr)] string Port, int Front);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtMode([MarshalAs(UnmanagedType.LPStr)] string Port, int OperatingMode);

        /// <summary>
        /// Declared public, so code outside the class can write to any port name directly without
        /// the empty-string check that Print makes.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 PrtWrite([MarshalAs(UnmanagedType.LPStr)] string Port,
                                                [MarshalAs(UnmanagedType.LPStr)] string PrtBuffer,
                                                UInt32 nPrtWritten);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtWriteBmpFromFile([MarshalAs(UnmanagedType.LPStr)] string Port,
                                                                [MarshalAs(UnmanagedType.LPStr)] string fileName,
                                                                int mode);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtPositionV([MarshalAs(UnmanagedType.LPStr)] string Port, char PosType, Int16 nCol);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtPositionH([MarshalAs(UnmanagedType.LPStr)] string Port, char PosType, Int16 nLine);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtCPI([MarshalAs(UnmanagedType.LPStr)] string Port, byte CharSize);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtLPI([MarshalAs(UnmanagedType.LPStr)] string Port, Int16 LPIsize);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtQuality([MarshalAs(UnmanagedType.LPStr)] string Port, Int16 Qlty);

        /// <summary>
        /// TxData holds the raw bytes to send, RESPINFO describes the reply to wait for, and the
        /// reply comes back in BUFREAD.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 DrvEscape([MarshalAs(UnmanagedType.LPStr)] string Port, System.Text.StringBuilder TxData, int timeout, ref BUFREAD Data, ref RESPINFO Resp);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtPosMetricV([MarshalAs(UnmanagedType.LPStr)] string Port, byte Type, Int16 where);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtPosMetricH([MarshalAs(UnmanagedType.LPStr)] string Port, byte Type, Int16 where);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtSetAttrib([MarshalAs(UnmanagedType.LPStr)] string Port, int Attrib, int Action);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtSetSpecialDoc([MarshalAs(UnmanagedType.LPStr)] string Port, int sp_doctype, int reserved, int Action);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtSetChar([MarshalAs(UnmanagedType.LPStr)] string Port, Int16 CharSet);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtReadWidth([MarshalAs(UnmanagedType.LPStr)] string Port, ref uint DocWidth);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtReadLeftDistance([MarshalAs(UnmanagedType.LPStr)] string Port, ref uint DocLeftDistance);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MntReadID([MarshalAs(UnmanagedType.LPStr)] string Port, System.Text.StringBuilder str1, System.Text.StringBuilder str2);

        /// <summary>
        /// Declared public, so it can be called without Mnt_WriteId and with any port name.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        public static extern Int16 MntWriteID([MarshalAs(UnmanagedType.LPStr)] String Port, [MarshalAs(UnmanagedType.LPStr)] String strDeviceID);

        /// <summary>
        /// Mnt_ReadCounter passes its second index as the reserved argument.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MntReadCounter([MarshalAs(UnmanagedType.LPStr)] string Port, Int16 CounterIndex, ref int ReadData, Int16 reserved);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 MntResetCounter([MarshalAs(UnmanagedType.LPStr)] string Port, Int16 CounterIndex, Int16 reserved);

        /// <summary>
        /// ADF_SetStatus requests a feeder mode with this call and then polls PrtGetADFStatus until
        /// the reported status matches.
        /// </summary>
        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtADF([MarshalAs(UnmanagedType.LPStr)] string Port, int ADFMode);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtSetSorter([MarshalAs(UnmanagedType.LPStr)] string Port, int FlapPos);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtGetADFStatus([MarshalAs(UnmanagedType.LPStr)] string Port, ref uint Status);

        [DllImport("PR2w32.dll", CharSet = CharSet.Ansi)]
        static extern Int16 PrtTestDoc([MarshalAs(UnmanagedType.LPStr)] string Port, ref uint DocStatus);

        #endregion
        /***************** PR2 Error Code********************/
        #region PR2 Error Code Definition
        public string GetErrorString(Int16 ErrorCode)
        {
            // Maps a driver status to a fixed name. Most codes map to the name of their
            // PR2_ErrorCode member; several map to a PRT_ERR_* style name instead.
            String StrError;
            // ErrorCode is matched by numeric value against each PR2_ErrorCode member cast to
            // Int16, so the mapping follows the enum's values.
            switch (ErrorCode)
            {
                case (Int16)PR2_ErrorCode.PR_OK:
                    StrError = "PR_OK";
                    break;
                case (Int16)PR2_ErrorCode.PR_NO_OPEN:
                    // PR_NO_OPEN is reported as PRT_ERR_NOTOPEN, not under its own name;
                    // PR_ALR_OPEN, PR_SWITCHED_OFF and PR_DISCONNECTED are renamed the same way.
                    StrError = "PRT_ERR_NOTOPEN";
                    break;
                case (Int16)PR2_ErrorCode.PR_ALR_OPEN:
                    StrError = "PRT_ERR_ALREADYOPEN";
                    break;
                case (Int16)PR2_ErrorCode.PR_ABORTED:
                    StrError = "PR_ABORTED";
                    break;
                case (Int16)PR2_ErrorCode.PR_NO_MEMORY:
                    StrError = "PR_NO_MEMORY";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOT_OWNED:
                    StrError = "PR_NOT_OWNED";
                    break;
                case (Int16)PR2_ErrorCode.PR_BIM:
                    StrError = "PR_BIM";
                    break;
                case (Int16)PR2_ErrorCode.PR_BUSY:
                    StrError = "PR_BUSY";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOT_SET:
                    StrError = "PR_NOT_SET";
                    break;
                case (Int16)PR2_ErrorCode.PR_SWITCHED_OFF:
                    StrError = "PRT_ERR_OFFLINE";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOT_SUPPORTED:
                    StrError = "PRT_ERR_UNSUPPORTEDFORMAT";
                    break;
                case (Int16)PR2_ErrorCode.PR_ERR_COMMAPI:
                    StrError = "PRT_ERR_COMMAPI";
                    break;
                case (Int16)PR2_ErrorCode.PR_BAD_RESPONSE:
                    StrError = "PR_BAD_RESPONSE";
                    break;
                case (Int16)PR2_ErrorCode.PR_BAD_PARAMETER:
                    // PR_BAD_PARAMETER and OCR_BAD_PARAMETER both produce PRT_ERR_INVALIDPARAM, so
                    // a name cannot be mapped back to a single code.
                    StrError = "PRT_ERR_INVALIDPARAM";
                    break;
                case (Int16)PR2_ErrorCode.PR_BADBUF:
                    StrError = "PR_BADBUF";
                    break;
                case (Int16)PR2_ErrorCode.PR_DOSDEVICE_ERROR:
                    StrError = "PR_DOSDEVICE_ERROR";
                    break;
                case (Int16)PR2_ErrorCode.PR_PORT_BUSY:
                    StrError = "PR_PORT_BUSY";
                    break;
                case (Int16)PR2_ErrorCode.PR_RX_OVERRUN:
                    StrError = "PR_RX_OVERRUN";
                    break;
                case (Int16)PR2_ErrorCode.PR_PARITY_ERR:
                    StrError = "PR_PARITY_ERR";
                    break;
                case (Int16)PR2_ErrorCode.PR_FRAMING_ERR:
                    StrError = "PR_FRAMING_ERR";
                    break;
                case (Int16)PR2_ErrorCode.PR_TX_OVERRUN:
                    StrError = "PR_TX_OVERRUN";
                    break;
                case (Int16)PR2_ErrorCode.PR_RX_BREAK:
                    StrError = "PR_RX_BREAK";
                    break;
                case (Int16)PR2_ErrorCode.PR_TX_ERR:
                    StrError = "PR_TX_ERR";
                    break;
                case (Int16)PR2_ErrorCode.PR_HUNG:
                    StrError = "PR_HUNG";
                    break;
                case (Int16)PR2_ErrorCode.PR_DISCONNECTED:
                    StrError = "PRT_ERR_NOTCONNECTED";
                    break;
                case (Int16)PR2_ErrorCode.PR_PAPJAM:
                    StrError = "PRT_ERR_PAPERJAM";
                    break;
                case (Int16)PR2_ErrorCode.PR_NULLEN:
                    StrError = "PR_NULLEN";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOMAGN:
                    StrError = "PR_NOMAGN";
                    break;
                case (Int16)PR2_ErrorCode.PR_ERR_STRIPE:
                    StrError = "PR_ERR_STRIPE";
                    break;
                case (Int16)PR2_ErrorCode.PR_ERR_MICR:
                    StrError = "PR_ERR_MICR";
                    break;
                case (Int16)PR2_ErrorCode.PR_ERR_CUTTER:
                    StrError = "PR_ERR_CUTTER";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOOCR:
                    StrError = "PR_NOOCR";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOJRNL:
                    StrError = "PR_NOJRNL";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOASF:
                    StrError = "PR_NOASF";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOACF:
                    StrError = "PR_NOACF";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOSORTERS:
                    StrError = "PR_NOSORTERS";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOSCANNER:
                    StrError = "PR_NOSCANNER";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOSCANNER_REAR:
                    StrError = "PR_NOSCANNER_REAR";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOSCANNER_FRONT:
                    StrError = "PR_NOSCANNER_FRONT";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOCHEQUE:
                    StrError = "PR_NOCHEQUE";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOBARCODE:
                    StrError = "PRT_ERR_NOBARDATA";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOMICR:
                    StrError = "PR_NOMICR";
                    break;
                case (Int16)PR2_ErrorCode.PR_NOBADGE:
                    StrError = "PR_NOBADGE";
                    break;
                case (Int16)PR2_ErrorCode.PR_LOCAL:
                    StrError = "PR_LOCAL";
                    break;
                case (Int16)PR2_ErrorCode.PR_ERR_LINE:
                    StrError = "PR_ERR_LINE";
                    break;
                case (Int16)PR2_ErrorCode.PR_CARTER:
                    StrError = "PR_CARTER";
                    break;
                case (Int16)PR2_ErrorCode.PR_STRIPE_NODATA:
                    StrError = "PR_STRIPE_NODATA";
                    break;
                case (Int16)PR2_ErrorCode.PR_WRN_EOP:
                    StrError = "PR_WRN_EOP";
                    break;
                case (Int16)PR2_ErrorCode.PR_NO_DOC:
                    // A missing document is reported as PRT_PAPER_NOTPRESENT rather than
                    // PR_NO_DOC.
                    StrError = "PRT_PAPER_NOTPRESENT";
                    break;
                case (Int16)PR2_ErrorCode.PR_BAD_COMMAND:
                    StrError = "PR_BAD_COMMAND";
                    break;
                case (Int16)PR2_ErrorCode.PR_HWERR:
                    StrError = "PR_HWERR";
                    break;
                case (Int16)PR2_ErrorCode.PR_TXTIMEOUT:
                    // Transmit and receive timeouts both give PRT_ERR_TIMEOUT; the RX case below
                    // returns the same string.
                    StrError = "PRT_ERR_TIMEOUT";
                    break;
                case (Int16)PR2_ErrorCode.PR_RXTIMEOUT:
                    StrError = "PRT_ERR_TIMEOUT";
                    break;
                case (Int16)PR2_ErrorCode.PR_ERRTYPE:
                    StrError = "PR_ERRTYPE";
                    break;
                case (Int16)PR2_ErrorCode.PR_BADSTRIP:
                    StrError = "PR_BADSTRIP";
                    break;
                case (Int16)PR2_ErrorCode.PR_WRN_LOCCART:
                    StrError = "PR_WRN_LOCCART";
                    break;
                case (Int16)PR2_ErrorCode.PR_WRN_JOURNAL:
                    StrError = "PR_WRN_JOURNAL";
                    break;
                case (Int16)PR2_ErrorCode.PR_WRN_SOF:
                    StrError = "PR_WRN_SOF";
                    break;
                case (Int16)PR2_ErrorCode.PR_WRN_DOC:
                    StrError = "PR_WRN_DOC";
                    break;
                case (Int16)PR2_ErrorCode.PR_WRN_RECEIPT:
                    StrError = "PR_WRN_RECEIPT";
                    break;
                case (Int16)PR2_ErrorCode.PR_BDG_PRESENT:
                    StrError = "PR_BDG_PRESENT";
                    break;
                case (Int16)PR2_ErrorCode.PR_DOC_NOT_ALIGNED:
                    StrError = "PR_DOC_NOT_ALIGNED";
                    break;
                case (Int16)PR2_ErrorCode.OCR_PROC_ERR:
                    StrError = "OCR_PROC_ERR";
                    break;
                case (Int16)PR2_ErrorCode.OCR_BAD_PARAMETER:
                    StrError = "PRT_ERR_INVALIDPARAM";
                    break;
                default:
                    // Any value without a case, such as a code the enum lacks, yields
                    // "UNKNOWN_ERROR", so the method never returns null.
                    StrError = "UNKNOWN_ERROR";
                    break;
            }
            return StrError;
        }
        #endregion

        /*************** 	PR2 Class Metodi **************/

        #region Class Constructor
        public Pr2_Class()
        {

            // Construction makes no driver call; the port stays closed until OpenPort.
            IsOpened = false;
        }
        #endregion

        #region Class Destructor
        /// <summary>
        /// The finalizer only clears the flag and makes no DrvClose call, so the port stays open in
        /// the driver unless Close is called.
        /// </summary>
        ~Pr2_Class()
        {
            IsOpened = false;
        }
        #endregion


        #region OpenPort Function
        /**********************************************************************/
        /************************OpenPort ROUTINE******************************/
        /**********************************************************************/
        public Int16 OpenPort(string Port, bool Reset)
        {
            // Opens the port given by name, fills the gPort capability flags and applies a
            // single-document print setup.
            Int16 Result;
            SETUPPRT PrinterPortConf = new SETUPPRT();
            DAT_CONF DataConf = new DAT_CONF();
            DAT_FORM PrinterSettingConf = new DAT_FORM();

            // "USB" is shorthand for "USB01". Any other name, including "COM1" or "USB02", goes to
            // the driver unchanged and is kept in gPort.Global for every later call.
            if (Port == "USB")
                gPort.Global = "USB01";
            else
                gPort.Global = Port;

            // DataConf goes to the driver by reference and comes back filled with the device
            // configuration; the fields are zeroed first so the request carries no leftover
            // values.
            DataConf.align_type = 0;
            DataConf.cheque_devs = 0;
            DataConf.devmode = 0;
            DataConf.ext_opts = 0;
            DataConf.int_opts = 0;
            DataConf.primarydev = 0;
            DataConf.prtype = 0;
            DataConf.strip_type = 0;

            // The serial settings 9600 baud, no parity, 8 data bits, 1 stop bit are sent on every
            // call of this overload, whatever the port name; the other overload lets the caller
            // choose them.
            PrinterPortConf.Baud = 9600;
            PrinterPortConf.Parity = (Byte)'N';
            PrinterPortConf.Data = 8;
            PrinterPortConf.Stop = 1;
            PrinterPortConf.Devmode = 0;


            // Reset true opens through DrvOpen, Reset false through DrvOpenSilent; both fill
            // DataConf the same way.
            if (Reset)
            {
                Result = DrvOpen(gPort.Global, ref PrinterPortConf, ref DataConf);
            }
            else
            {
                Result = DrvOpenSilent(gPort.Global, ref PrinterPortConf, ref DataConf);
            }
            // On a failed open the driver status is returned at once. gPort.Global already holds
            // the new name, while IsOpened and the capability flags keep their earlier values.
            if (Result != (Int16)PR2_ErrorCode.PR_OK) return Result;

            // The three stripe flags and ScanToMem are reset on each successful open. HasMicr,
            // HasScanner and HasADF are only ever set true below, and nothing in this class sets
            // them false.
            gPort.HasMagneticH = false;
            gPort.HasMagneticV80 = false;
            gPort.HasMagneticV160 = false;
            gPort.ScanToMem = false;

            
            if ((DataConf.prtype) == PR2E_PLUS_TYPE) 
                gPort.PrType = "Pr2 Plus";
            else if ((DataConf.prtype) == PR2TYPE) 
                gPort.PrType = "Pr2";
            else 
                gPort.PrType = "none";

            // Bit 8 of int_opts (mask 0x80) marks the MICR reader; see BitIsSet for how positions
            // become masks.
            if (BitIsSet(
                DataConf.int_opts, HAS_MICR) ==true)
                gPort.HasMicr = true;
            
            if (BitIsSet(
                DataConf.int_opts, HAS_SCANNER) ==true)
                gPort.HasScanner = true;
            
            // Only this overload reads the ADF bit; ScanPlusWindow reads gPort.HasADF when it
            // builds the rear window.
            if (BitIsSet(
                DataConf.int_opts, HAS_ADF) ==true)
                gPort.HasADF = true;
            
            // A horizontal reader needs both the HAS_MAGN bit (0x01) and strip_type 3. For
            // example, int_opts 0x01 with strip_type 2 sets only HasMagneticV80.
            if ((BitIsSet(
                DataConf.int_opts, HAS_MAGN) ==true) && (DataConf.strip_type == HORIZONTAL)) 
                gPort.HasMagneticH = true;
            
            if (DataConf.strip_type == VERT080BPI) 
                gPort.HasMagneticV80 = true;
            
            if (DataConf.strip_type == VERT160BPI) 
                gPort.HasMagneticV160 = true;
            
            // Default form: single document, code 62 pitch, quality 0, lpi 40, 50 lines,
            // step_offset 100, left margin 0, input and output device 1.
            PrinterSettingConf.cutter_pos = 0;
            PrinterSettingConf.doctype = SINGLEDOC;
            PrinterSettingConf.cpi = CPI16_6;
            PrinterSettingConf.quality = 0;
            PrinterSettingConf.lpi = 40;
            PrinterSettingConf.lineno = 50;
            PrinterSettingConf.step_offset = 100;
            PrinterSettingConf.Left_margin = 0;
            PrinterSettingConf.input_dev = 1;
            PrinterSettingConf.output_dev = 1;

            // The port counts as opened only once these settings are accepted. If PrtSet fails,
            // its status is returned and IsOpened stays unchanged, although the driver open above
            // succeeded.
            Result = PrtSet(gPort.Global, ref PrinterSettingConf);
            if (Result == (Int16)PR2_ErrorCode.PR_OK) IsOpened = true;

            return Result;
        }
        #endregion

        #region OpenPort Function (serial)
        /**********************************************************************/
        /************************OpenPort ROUTINE******************************/
        /**********************************************************************/
        public Int16 OpenPort(string Port,
                        SERIAL_BAUD sbaud,
                        SERIAL_BITS sbits,
                        SERIAL_PARITY sparity,
                        SERIAL_STOP sstop,
                        bool Reset)
        {
            Int16 Result;
            SETUPPRT PrinterPortConf = new SETUPPRT();
            DAT_CONF DataConf = new DAT_CONF();
            DAT_FORM PrinterSettingConf = new DAT_FORM();

            // The stripe flags are cleared before the name is checked, so even a rejected call
            // leaves them false. Unlike the other overload, ScanToMem is not touched here.
            gPort.HasMagneticH = false;
            gPort.HasMagneticV80 = false;
            gPort.HasMagneticV160 = false;

            // Contains is case-sensitive: "COM3" passes, but "com3" or "USB01" returns
            // PR_BAD_PARAMETER before any driver call and leaves gPort.Global unchanged.
            if (!Port.Contains("COM")) return (Int16)PR2_ErrorCode.PR_BAD_PARAMETER;
            gPort.Global = Port;

            DataConf.align_type = 0;
            DataConf.cheque_devs = 0;
            DataConf.devmode = 0;
            DataConf.ext_opts = 0;
            DataConf.int_opts = 0;
            DataConf.primarydev = 0;
            DataConf.prtype = 0;
            DataConf.strip_type = 0;

            // The enum values are cast directly into SETUPPRT, so their numeric values must be
            // what the driver expects; for example, SERIAL_PARITY becomes the Parity byte.
            PrinterPortConf.Baud = (Int16)sbaud;
            PrinterPortConf.Parity = (Byte)sparity;
            PrinterPortConf.Data = (Byte)sbits;
            PrinterPortConf.Stop = (Byte)sstop;
            PrinterPortConf.Devmode = 0;

            if (Reset)
            {
                Result = DrvOpen(gPort.Global, ref PrinterPortConf, ref DataConf);
            }
            else
            {
                Result = DrvOpenSilent(gPort.Global, ref PrinterPortConf, ref DataConf);
            }
            // Failure returns the driver status; gPort.Global has already been set to the new
            // port.
            if (Result != (Int16)PR2_ErrorCode.PR_OK) return Result;

            

            if (DataConf.prtype == PR2E_PLUS_TYPE) 
                gPort.PrType = "Pr2 Plus";
            else if (DataConf.prtype == PR2TYPE) 
                gPort.PrType = "Pr2";
            else 
                gPort.PrType = "none";

            if (BitIsSet(
                DataConf.int_opts, HAS_MICR) ==true)
                gPort.HasMicr = true;

            if (BitIsSet(
                DataConf.int_opts, HAS_SCANNER) == true)
                gPort.HasScanner = true;

            // Same stripe rules as the other overload, but this overload sets no ADF flag, so
            // HasADF keeps whatever value it had.
            if ((BitIsSet(
                DataConf.int_opts, HAS_MAGN) ==true) && (DataConf.strip_type == HORIZONTAL)) 
                gPort.HasMagneticH = true;

            if (DataConf.strip_type == VERT080BPI) 
                gPort.HasMagneticV80 = true;

            if (DataConf.strip_type == VERT160BPI) 
                gPort.HasMagneticV160 = true;

            PrinterSettingConf.cutter_pos = 0;
            // The serial form differs from the other overload: document type BOOKH, 140 lines and
            // step_offset 43; the other fields match.
            PrinterSettingConf.doctype = BOOKH;
            PrinterSettingConf.cpi = CPI16_6;
            PrinterSettingConf.quality = 0;
            PrinterSettingConf.lpi = 40;
            PrinterSettingConf.lineno = 140;
            PrinterSettingConf.step_offset = 43;
            PrinterSettingConf.Left_margin = 0;
            PrinterSettingConf.input_dev = 1;
            PrinterSettingConf.output_dev = 1;

            // As in the other overload, IsOpened becomes true only when PrtSet returns PR_OK.
            Result = PrtSet(gPort.Global, ref PrinterSettingConf);
            if (Result == (Int16)PR2_ErrorCode.PR_OK) IsOpened = true;

            return Result;
        }
        #endregion

        #region Close Function
        /**********************************************************************/
        /************************Close PORT ROUTINE****************************/
        /**********************************************************************/
        public bool Close()
        {
            // If DrvClose fails, false is returned and IsOpened is left as it was; gPort.Global is
            // never cleared.
            if (DrvClose(gPort.Global) != (Int16)PR2_ErrorCode.PR_OK) return false;
            IsOpened = false;
            return true;
        }
        #endregion

        #region InsertDoc Function
        public Int16 InsertDoc()
        {
            // Requests document input with argument 1, the same value PrintText uses, and returns
            // the raw driver status.
            return PrtInput(gPort.Global, 1);
        }
        #endregion

        #region Reset Function
        public bool Reset()
        {
            // Only success or failure is reported; the driver's status code is dropped.
            if (DrvReset(gPort.Global) != (Int16)PR2_ErrorCode.PR_OK) return false;
            else return true;
        }
        #endregion

        #region ReadMicr Function
        public Boolean ReadMicr(PR2_MicrFont MicrFont, ref string MicrDataOut)
        {
            // Reads one MICR line with the given font. On failure the out string holds a message
            // instead of data, so callers must check the returned bool before using it.
            const ushort MICRLEN = 110;
           
            MICRFORM MicrSetParameter = new MICRFORM();
            Int16 Result;            
            // The buffer starts as a single space with capacity 110, and that capacity is what
            // MicrRead is told it may fill.
            System.Text.StringBuilder ReadBuffer = new System.Text.StringBuilder(" ", MICRLEN);
            

            // Reads are not automatic, space detection is off and the driver gets 3 retries.
            MicrSetParameter.autom = 0;
            MicrSetParameter.font = (Byte)MicrFont;
            MicrSetParameter.retries = 3;
            MicrSetParameter.space_detect = 0;

            // MicrSet must succeed before MicrRead is attempted; the font chosen here applies to
            // the read that follows.
            Result = MicrSet(gPort.Global, ref MicrSetParameter);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                // PR_NOMICR gets its own message; every other setup failure gives "Micr set
                // Failure" and the status code is lost.
                if (Result == (Int16)PR2_ErrorCode.PR_NOMICR)
                {
                    MicrDataOut = "Micr is not present";
                    return false;
                }
                MicrDataOut = "Micr set Failure";
                return false;
            }

            // The capacity, 110 here, is passed in as the length by reference, so the driver can
            // report a different length back.
            ushort BufferLenght = (ushort)ReadBuffer.Capacity;
            Result = MicrRead(gPort.Global, ReadBuffer, ref BufferLenght);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                // The status number is appended to the message text; for example, status -5 gives
                // "Micr read error -5".
                MicrDataOut = "Micr read error " + Result.ToString();
                return false;
            }
            // The whole builder content is returned; the length the driver wrote back is not used
            // to trim it.
            MicrDataOut = ReadBuffer.ToString();
            return true;

        }
        #endregion

        #region ScanSet Function
       
        public Int16 ScanSet(PR2_ImageBPP ImageBPP,
                            PR2_ScanDPI DPI,
                            PR2_AcquisitionType AcqType,
                            Boolean AutomaticEject)
        {
            // Applies the scan setup on its own. ScanFull, ScanFullMem, ScanPlus and
            // ScanPlusWindow each build this same structure again, so a change here does not reach
            // them.
            SCAN_SET_PLUS SetScanParameter = new SCAN_SET_PLUS();
            

            if (AutomaticEject) SetScanParameter.EjectType = SC_AUTOMATIC_EJECT;
            else SetScanParameter.EjectType = SC_MANUAL_EJECT;

            SetScanParameter.AcquisitionType = (Byte)AcqType;
            // Front and rear CIS types are both fixed to red-green; the caller cannot select
            // another light source.
            SetScanParameter.CisFrontType = SC_RED_GREEN;
            SetScanParameter.CisRearType = SC_RED_GREEN;
            SetScanParameter.ResolutionType = (Byte)DPI;
            // Only BITS_PER_PIXEL_24 selects RGB order; every other depth, including 1 and 8 bits,
            // is sent as gray.
            if (ImageBPP == PR2_ImageBPP.BITS_PER_PIXEL_24)
                SetScanParameter.ColorOrder = COLOR_ORDER_RGB;
            else
                SetScanParameter.ColorOrder = COLOR_ORDER_GRAY;

            return ScanSet_Plus(gPort.Global, ref SetScanParameter);

        }
        #endregion

        #region ScanFull Function
        public Int16 ScanFull(String nomeFile,
                        PR2_ScanMode ScanMode,
                      PR2_ImageBPP ImageBPP,
                     PR2_ScanDPI DPI,
                     PR2_AcquisitionType AcqType,
                     Boolean AutomaticEject)
        {
            Int16 Result;
            // Full-page scan to bitmap files: first the scanner setup, then the read, with the
            // same depth used for both sides.
            SCANNER_FULL_PLUS ScanFull = new SCANNER_FULL_PLUS();
            SCAN_SET_PLUS SetScanParameter = new SCAN_SET_PLUS();
            System.Text.StringBuilder ImageFrontName = new System.Text.StringBuilder();
            System.Text.StringBuilder ImageRearName = new System.Text.StringBuilder();

            // Marks the latest scan as file output, so gPort no longer describes an in-memory
            // image.
            gPort.ScanToMem = false;

            // ScanMode is stored from either block; SCAN_FRONT_REAR runs both, and they store the
            // same value. A mode outside these three leaves the structure at its defaults.
            if ((ScanMode == PR2_ScanMode.SCAN_FRONT) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanFull.ScanMode = (Int16)ScanMode;
                ScanFull.LuminF = 100;
                ScanFull.SogliaF = 128;
                ScanFull.BitsPerPixelF = (Int16)ImageBPP;
            }

            // The rear side gets the same brightness 100, threshold 128 and depth as the front.
            if ((ScanMode == PR2_ScanMode.SCAN_REAR) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanFull.ScanMode = (Int16)ScanMode;
                ScanFull.LuminR = 100;
                ScanFull.SogliaR = 128;
                ScanFull.BitsPerPixelR = (Int16)ImageBPP;
            }

            // The scan setup is rebuilt here and not taken from an earlier ScanSet call, so every
            // full scan resends it.
            if (AutomaticEject) SetScanParameter.EjectType = SC_AUTOMATIC_EJECT;
            else SetScanParameter.EjectType = SC_MANUAL_EJECT;

            SetScanParameter.AcquisitionType = (Byte)AcqType;
            SetScanParameter.CisFrontType = SC_RED_GREEN;
            SetScanParameter.CisRearType = SC_RED_GREEN;
            SetScanParameter.ResolutionType = (Byte)DPI;
            if (ImageBPP == PR2_ImageBPP.BITS_PER_PIXEL_24)
                SetScanParameter.ColorOrder = COLOR_ORDER_RGB;
            else
                SetScanParameter.ColorOrder = COLOR_ORDER_GRAY;

            // If the setup is rejected, no read is attempted and that status is returned.
            Result = ScanSet_Plus(gPort.Global, ref SetScanParameter);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }

                      
            // Suffixes are appended to the base name; for example, "C:\scan\doc" gives
            // "C:\scan\docF.bmp" and "C:\scan\docR.bmp". Both names are set whatever side is
            // scanned.
            ImageFrontName.Append(nomeFile + "F.bmp");
            ImageRearName.Append(nomeFile + "R.bmp");
            ScanFull.BitmapNameF = ImageFrontName.ToString();
            ScanFull.BitmapNameR = ImageRearName.ToString();
            // Full scan with measurement, written to the files named above; the status is returned
            // unchanged.
            Result = ScanReadFull_Plus(gPort.Global, ref ScanFull, SCAN_FULL_WITH_MEASURE, SCAN_OUTPUT_FORMAT_FILE);

            return Result;
        }
        #endregion

        #region ScanFullMem Function
        public Int16 ScanFullMem(PR2_ScanMode ScanMode,
                                PR2_ImageBPP ImageBPP,
                            PR2_ScanDPI DPI,
                        PR2_AcquisitionType AcqType,
                     Boolean AutomaticEject)
        {

            Int16 Result;
            SCANNER_FULL_PLUS ScanFull = new SCANNER_FULL_PLUS();
            SCAN_SET_PLUS SetScanParameter = new SCAN_SET_PLUS();

            // ScanToMem is set before the setup and the read, so it is true even if either fails.
            gPort.ScanToMem = true;

            // The side selection matches ScanFull; only the output target differs.
            if ((ScanMode == PR2_ScanMode.SCAN_FRONT) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanFull.ScanMode = (Int16)ScanMode;
                ScanFull.LuminF = 100;
                ScanFull.SogliaF = 128;
                ScanFull.BitsPerPixelF = (Int16)ImageBPP;
            }

            if ((ScanMode == PR2_ScanMode.SCAN_REAR) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanFull.ScanMode = (Int16)ScanMode;
                ScanFull.LuminR = 100;
                ScanFull.SogliaR = 128;
                ScanFull.BitsPerPixelR = (Int16)ImageBPP;
            }

            if (AutomaticEject) SetScanParameter.EjectType = SC_AUTOMATIC_EJECT;
            else SetScanParameter.EjectType = SC_MANUAL_EJECT;

            SetScanParameter.AcquisitionType = (Byte)AcqType;
            SetScanParameter.CisFrontType = SC_RED_GREEN;
            SetScanParameter.CisRearType = SC_RED_GREEN;
            SetScanParameter.ResolutionType = (Byte)DPI;
            if (ImageBPP == PR2_ImageBPP.BITS_PER_PIXEL_24)
                SetScanParameter.ColorOrder = COLOR_ORDER_RGB;
            else
                SetScanParameter.ColorOrder = COLOR_ORDER_GRAY;

            // A setup failure returns before the read, so the gPort image fields keep their
            // previous values in that case.
            Result = ScanSet_Plus(gPort.Global, ref SetScanParameter);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }



            // Pointers and lengths start empty so that the values read back afterwards come only
            // from this call.
            ScanFull.llImageF = 0;
            ScanFull.llImageR = 0;
            ScanFull.pImageF = IntPtr.Zero;
            ScanFull.pImageR = IntPtr.Zero;
            // Memory output: the driver is expected to fill llImageF/llImageR and pImageF/pImageR
            // in the structure passed by reference.
            Result = ScanReadFull_Plus(gPort.Global, ref ScanFull, SCAN_FULL_WITH_MEASURE, SCAN_OUTPUT_FORMAT_MEM);
            
            // The results are copied to gPort whatever the read status; after a failed read gPort
            // holds whatever the structure contains, zeros if the driver left it untouched.
            gPort.llImageF = ScanFull.llImageF;
            gPort.llImageR = ScanFull.llImageR;
            gPort.pImageF = ScanFull.pImageF;
            gPort.pImageR = ScanFull.pImageR;


            return Result;
        }
        #endregion

        #region ScanPlus Function
        
        public Int16 ScanPlus(string nomeFile,
                                PR2_ScanMode ScanMode,
                                PR2_ImageBPP ImageBPP,
                                PR2_ScanDPI DPI,
                                PR2_AcquisitionType AcqType,
                                Boolean AutomaticEject,
                                float StartX,
                                float StartY,
                                float EndX,
                                float EndY)
        {
            Int16 Result;
            
            System.Text.StringBuilder ImageFrontName = new System.Text.StringBuilder();
            System.Text.StringBuilder ImageRearName = new System.Text.StringBuilder();

            int MaxHeight;
            int MaxWidth;
            int Resolution;
            SCANNER_PLUS ScanCrop = new SCANNER_PLUS();
            SCAN_SET_PLUS SetScanParameter = new SCAN_SET_PLUS();
            SCANNER_BMP_PLUS ScanBmp = new SCANNER_BMP_PLUS();
            
            // Both sides start at 8 bits, brightness 100 and threshold 128; the blocks below then
            // apply the requested depth to the selected sides.
            ScanCrop.BitsPerPixelR = 8;
            ScanCrop.LuminR = 100;
            ScanCrop.SogliaR = 128;
            ScanCrop.BitsPerPixelF = 8;
            ScanCrop.LuminF = 100;
            ScanCrop.SogliaF = 128;

            // Marks the latest scan as file output, as ScanFull does.
            gPort.ScanToMem = false;

            // Both file names are built from the base name with F.bmp and R.bmp suffixes, whatever
            // side is scanned.
            ImageFrontName.Append(nomeFile + "F.bmp");
            ImageRearName.Append(nomeFile + "R.bmp");
            ScanBmp.BitmapNameF = ImageFrontName.ToString();
            ScanBmp.BitmapNameR = ImageRearName.ToString();


            if ((ScanMode == PR2_ScanMode.SCAN_FRONT) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanCrop.ScanMode = (Int16)ScanMode;
                ScanCrop.LuminF = 100;
                ScanCrop.SogliaF = 128;
                ScanCrop.BitsPerPixelF = (Int16)ImageBPP;
            }

            if ((ScanMode == PR2_ScanMode.SCAN_REAR) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanCrop.ScanMode = (Int16)ScanMode;
                ScanCrop.LuminR = 100;
                ScanCrop.SogliaR = 128;
                ScanCrop.BitsPerPixelR = (Int16)ImageBPP;
            }

            // These preset values stay in force for any DPI value that no case matches.
            Resolution = SCAN_RESOLUTION_200;
            MaxHeight = MAX_PAGE_HEIGH_200;
            MaxWidth = MAX_PAGE_WIDTH_200;
            switch (DPI)
            {
                case PR2_ScanDPI.SC_RESOLUTION_200:
                    Resolution = SCAN_RESOLUTION_200;
                    MaxHeight = MAX_PAGE_HEIGH_200;
                    MaxWidth = MAX_PAGE_WIDTH_200;
                    break;

                // 203 dpi converts coordinates at 203 but clamps to the 200 dpi page limits, 1664
                // by 2338 pixels.
                case PR2_ScanDPI.SC_RESOLUTION_203:
                    Resolution = SCAN_RESOLUTION_203;
                    MaxHeight = MAX_PAGE_HEIGH_200;
                    MaxWidth = MAX_PAGE_WIDTH_200;
                    break;

                case PR2_ScanDPI.SC_RESOLUTION_300:
                    Resolution = SCAN_RESOLUTION_300;
                    MaxHeight = MAX_PAGE_HEIGH_300;
                    MaxWidth = MAX_PAGE_WIDTH_300;
                    break;

                case PR2_ScanDPI.SC_RESOLUTION_600:
                    Resolution = SCAN_RESOLUTION_600;
                    MaxHeight = MAX_PAGE_HEIGH_600;
                    MaxWidth = MAX_PAGE_WIDTH_600;
                    break;
            }

            // Coordinates are taken in centimetres: times 10 gives millimetres, divided by 25.4
            // gives inches, and times dpi gives pixels, truncated toward zero by the cast. For
            // example, EndX 8.5 at 200 dpi gives 85 / 25.4 * 200 = 669.29, so 669.
            ScanCrop.startx = (int)(((StartX * 10f) / 25.4) * Resolution);
            ScanCrop.starty = (int)(((StartY * 10f) / 25.4) * Resolution);
            ScanCrop.endx = (int)(((EndX * 10f) / 25.4) * Resolution);
            ScanCrop.endy = (int)(((EndY * 10f) / 25.4) * Resolution);

            // Only end coordinates are clamped, and only from above. For example, EndY 30 at 200
            // dpi gives 2362, which becomes 2338; start values and negative values pass through
            // unchanged.
            if (ScanCrop.endy > MaxHeight)
                ScanCrop.endy = MaxHeight;
            if (ScanCrop.endx > MaxWidth)
                ScanCrop.endx = MaxWidth;

            // The setup block is the same as in ScanSet; it is sent only after the window has been
            // computed.
            if (AutomaticEject) SetScanParameter.EjectType = SC_AUTOMATIC_EJECT;
            else SetScanParameter.EjectType = SC_MANUAL_EJECT;

            SetScanParameter.AcquisitionType = (Byte)AcqType;
            SetScanParameter.CisFrontType = SC_RED_GREEN;
            SetScanParameter.CisRearType = SC_RED_GREEN;
            SetScanParameter.ResolutionType = (Byte)DPI;
            if (ImageBPP == PR2_ImageBPP.BITS_PER_PIXEL_24)
                SetScanParameter.ColorOrder = COLOR_ORDER_RGB;
            else
                SetScanParameter.ColorOrder = COLOR_ORDER_GRAY;


            // A rejected setup returns before any read, so no bitmap is written.
            Result = ScanSet_Plus(gPort.Global, ref SetScanParameter);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }

         
            // Window number 1, output to file and flag 0 make this a single-window
            // acquisition. The driver writes the bitmaps named in ScanBmp.
            Result = ScanRead_Plus(gPort.Global, ref ScanCrop, ref ScanBmp, 1, SCAN_OUTPUT_FORMAT_FILE, 0);

            return Result;
        }
        #endregion

        #region Eject document
        /**********************************************************************/
        /**********************Eject document function*************************/
        /**********************************************************************/
        public bool Eject()
        {
            // The PrtOutput status is discarded and true is always returned, so a failed eject
            // cannot be detected through this overload.
            PrtOutput(gPort.Global, 1);
            return true;
        }
        /**********************************************************************/
        /**********************Eject document function*************************/
        /**********************************************************************/
        public Int16 Eject(PR2_EjectDev where)
        {
            // The eject target comes from the PR2_EjectDev value cast to Int16; the driver status
            // is returned.
            return PrtOutput(gPort.Global, (Int16)where);
        }
        #endregion

        #region PrintText Function
        
        public bool PrintText(string Buff, Int16 Ncol, Int16 Nline, byte Cpi, Int16 Qlty, PR2_CHARSET CharSet)
        {
            uint Len;
            // The character set is sent only when its numeric value is 0 or more, so a negative
            // enum value leaves the current setting.
            if ((Int16)CharSet >= 0)
            {
                PrtSetChar(gPort.Global, (Int16)CharSet);
            }
            // Cpi is a byte and can never be negative, so PrtCPI is called on every print; its
            // status, like those of PrtSetChar and PrtQuality, is not checked.
            if (Cpi >= 0)
            {
                PrtCPI(gPort.Global, Cpi);                               /* Select print CPI */
            }
            // A negative Qlty skips the quality change and keeps the current setting.
            if (Qlty >= 0)
            {
                PrtQuality(gPort.Global, Qlty);                           /* Select print Quality */
            }

            // Document input must succeed before positioning; a failed insert returns false with
            // nothing printed.
            if (PrtInput(gPort.Global, 1) != (Int16)PR2_ErrorCode.PR_OK) return false;

            // The vertical position is set before the horizontal one, both with type 'L'; a
            // negative value skips that axis.
            if (Nline >= 0)
            {
                if (PrtPositionV(gPort.Global, 'L', Nline) != (Int16)PR2_ErrorCode.PR_OK) return false;
            }

            if (Ncol >= 0)
            {
                if (PrtPositionH(gPort.Global, 'L', Ncol) != (Int16)PR2_ErrorCode.PR_OK) return false;
            }



            // The length passed is the string's character count. The document is not ejected
            // afterwards, unlike in PrintFile and PrintImage.
            Len = (uint)Buff.Length;
              if (PrtWrite(gPort.Global, Buff, Len) != (Int16)PR2_ErrorCode.PR_OK) return false;

            return true;
        }
        #endregion

        #region Print File Fuction
        /**********************************************************************/
        /************************PrintFile ROUTINE*****************************/
        /**********************************************************************/
        public bool PrintFile(string NomeFile)
        {
            uint PrintedBytes;
            // A missing or unreadable file throws from the FileStream constructor instead of
            // returning false.
            FileStream fs  = new FileStream(NomeFile, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);
            string text = sr.ReadToEnd();
            sr.Close();
            fs.Close();

            // The whole file is sent in one PrtWrite with its decoded character count. No PrtInput
            // is issued first, unlike in PrintText.
            PrintedBytes = (uint)text.Length;
            if (PrtWrite(gPort.Global, text, PrintedBytes) != (Int16)PR2_ErrorCode.PR_OK) return false;
            // Eject runs only after a successful write, and its own status is ignored.
            PrtOutput(gPort.Global, 1);

            return true;
        }
        #endregion

        #region PrintImage Function
    
        public bool PrintImage(string NomeFile)
        {
            // Bitmap file printing with mode 0; on failure nothing is ejected and false is
            // returned.
            if (PrtWriteBmpFromFile(gPort.Global, NomeFile, 0) != (Int16)PR2_ErrorCode.PR_OK) return false;
            PrtOutput(gPort.Global, 1);

            return true;
        }
        #endregion

        #region Read Magnetic function
        /**********************************************************************/
        /************************Read Magnetic function************************/
        /**********************************************************************/
        public Int16 ReadMagnetic(PR2_MagneticStripeType StripeType, ushort width, ref string MagneticData)
        {
            Int16 Result;
            // Up to 110 characters are offered to the driver; both the capacity and BuffLen start
            // at this value.
            const ushort MAGLEN = 110;
            ushort BuffLen = MAGLEN;
            System.Text.StringBuilder ReadBuffer = new System.Text.StringBuilder(" ", MAGLEN); 


            // Depends on the flags set by OpenPort: with no reader flag set, PR_NOMAGN is returned
            // before any driver call.
            if (!gPort.HasMagneticH && !gPort.HasMagneticV80 && !gPort.HasMagneticV160)
            {
                return (Int16)PR2_ErrorCode.PR_NOMAGN;
            }

            // A horizontal reader takes precedence. StripeType and width only reach the driver on
            // this path; the vertical path ignores both.
            if (gPort.HasMagneticH)
            {
                MAGNETICFORMH SetMagnParameterH = new MAGNETICFORMH();

                // Horizontal setup: 16 retries and zero displacement, end sentinel and
                // duplication.
                SetMagnParameterH.retries = 16;
                SetMagnParameterH.displacement = 0;
                SetMagnParameterH.EndOfSentinel = 0;
                SetMagnParameterH.width = width;
                SetMagnParameterH.duplication = 0;
                SetMagnParameterH.type = (Int16)StripeType;

                Result = MagnSetH(gPort.Global, ref SetMagnParameterH);
            }
            else
            {
                MAGNETICFORMV SetMagnParameterV = new MAGNETICFORMV();

                // Density is VERT080BPI (2) for an 80 bpi reader and 0 otherwise, which is the
                // case when only HasMagneticV160 is set.
                if (gPort.HasMagneticV80)
                {
                    SetMagnParameterV.density = VERT080BPI;
                }
                else
                {
                    SetMagnParameterV.density = 0;
                }
                SetMagnParameterV.retries = 16;
                Result = MagnSetV(gPort.Global, ref SetMagnParameterV);
            }

            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }
            // BuffLen goes in as 110 by reference; the value the driver writes back is not used
            // afterwards.
            Result = MagnRead(gPort.Global, ReadBuffer, ref BuffLen);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }

            // MagneticData changes only on success; after any failure it keeps the caller's value.
            MagneticData = ReadBuffer.ToString();

            return (Int16)PR2_ErrorCode.PR_OK;
        }
        #endregion

        #region Write Magnetic Function
        /**********************************************************************/
        /************************WriteMagnetic ROUTINE*************************/
        /**********************************************************************/
        public Int16 WriteMagnetic(PR2_MagneticStripeType StripeType, ushort width, string buffer)
        {
            Int16 Result;
            // The cast to ushort wraps long strings; for example, 65536 characters become length 0
            // and are rejected below as PR_BAD_PARAMETER.
            ushort BuffLen = (ushort)buffer.Length;
            // An empty buffer is rejected before the reader check, so it returns PR_BAD_PARAMETER
            // even on a device without a stripe reader.
            if (BuffLen == 0)
            {
                return (Int16)PR2_ErrorCode.PR_BAD_PARAMETER;
            }
            if (!gPort.HasMagneticH && !gPort.HasMagneticV80 && !gPort.HasMagneticV160)
            {
                return (Int16)PR2_ErrorCode.PR_NOMAGN;
            }

            // Reader setup follows the same rules as ReadMagnetic: horizontal first, otherwise
            // vertical with density 2 or 0.
            if (gPort.HasMagneticH)
            {
                MAGNETICFORMH SetMagnParameterH = new MAGNETICFORMH();
                SetMagnParameterH.retries = 16;
                SetMagnParameterH.displacement = 0;
                SetMagnParameterH.EndOfSentinel = 0;
                SetMagnParameterH.width = width;
                SetMagnParameterH.duplication = 0;
                SetMagnParameterH.type = (short)StripeType;

                Result = MagnSetH(gPort.Global, ref SetMagnParameterH);
            }
            else
            {
                MAGNETICFORMV SetMagnParameterV = new MAGNETICFORMV();

                if (gPort.HasMagneticV80)
                {
                    SetMagnParameterV.density = VERT080BPI;
                }
                else
                {
                    SetMagnParameterV.density = 0;
                }

                SetMagnParameterV.retries = 16;
                Result = MagnSetV(gPort.Global, ref SetMagnParameterV);
            }

            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }
            // The string is sent with its character count as the length; any failure status is
            // returned as is.
            Result = MagnWrite(gPort.Global, buffer, BuffLen);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }
            return (Int16)PR2_ErrorCode.PR_OK;
        }
        #endregion

        #region SendEscape Function
        /**********************************************************************/
        /************************SendEscape ROUTINE****************************/
        /**********************************************************************/
        public Int16 SendEscape(System.Text.StringBuilder Buffer, Int32 timeout, UInt32 ByteToRead, ref string Answer)
        {
            BUFREAD BufMem = new BUFREAD();
            RESPINFO Resp = new RESPINFO();
            Int16 Result;
            // The reply is described as having no start or terminator character and a fixed length
            // of ByteToRead bytes.
            Resp.first_char = 0;
            Resp.terminator_char = 0;
            Resp.expected_chars = ByteToRead;
            // The reply timeout inside RESPINFO is fixed at 1000, while the caller's timeout goes
            // to DrvEscape as a separate argument.
            Resp.timeout = 1000;
            Result = DrvEscape(gPort.Global, Buffer, timeout, ref BufMem, ref Resp);
            // Answer is set only when the reply length equals ByteToRead. For example, ByteToRead
            // 4 with 3 bytes received returns PR_OK but leaves Answer unchanged.
            if ((Result == (Int16)PR2_ErrorCode.PR_OK) && (BufMem.LenData == ByteToRead))
            {
                Answer = BufMem.BufRead;
            }
            return Result;
        }
        #endregion

        #region SetPrintPosition function
        /**********************************************************************/
        /************************SetVMetricPos ROUTINE*************************/
        /**********************************************************************/
        public Int16 SetPrintPosition(PR2_Position Pos, Int16 where)
        {
            Int16 Result;

            // HORIZONTAL selects PrtPosMetricH; every other PR2_Position value goes to
            // PrtPosMetricV. Both use type 'L' passed as a byte.
            if (Pos == PR2_Position.HORIZONTAL)
                Result = PrtPosMetricH(gPort.Global, (byte)'L', where);
            else
                Result = PrtPosMetricV(gPort.Global, (byte)'L', where);


            return Result;
        }
        #endregion

        #region SetLinePosition function
        /**********************************************************************/
        /************************SetLinePosition ROUTINE***********************/
        /**********************************************************************/
        public Int16 SetLinePosition(Int16 Nline)
        {
            // Uses the same 'L' line positioning as PrintText but without inserting a document
            // first.
            return PrtPositionV(gPort.Global, 'L', Nline);
        }
        #endregion

        #region SetLPI Function
        /**********************************************************************/
        /************************Set LPI ROUTINE***********************/
        /**********************************************************************/
        public Int16 SetLPI(short lpi)
        {
            // The lpi value is passed to the driver unchanged.
            return PrtLPI(gPort.Global, lpi);
        }
        #endregion

        #region SetCPI Function
        /**********************************************************************/
        /****************Set Print Cahracter per inch ROUTINE******************/
        /**********************************************************************/
        public Int16 SetCPI(PR2_CPI CPI)
        {
            // The enum is cast to a byte, so its numeric value is the driver's CPI code, as in the
            // CPI* constants.
            return PrtCPI(gPort.Global, (byte)CPI);
        }
        #endregion

        #region Set Quality Function
        /**********************************************************************/
        /*******************Set Quality print ROUTINE**************************/
        /**********************************************************************/
        public Int16 SetQuality(PR2_QUALITY QUALITY)
        {
            // The quality value is cast to a byte and then widened to Int16 for the driver.
            return PrtQuality(gPort.Global, (byte)QUALITY);
        }
        #endregion

        #region Print Function
        /**********************************************************************/
        /*******************Print ROUTINE**************************************/
        /**********************************************************************/
        public Int16 Print(string buffer)
        {
            uint BuffLen = (uint)buffer.Length;
            // An empty string returns PR_BAD_PARAMETER without a driver call. No document input or
            // eject is done here, so the caller must handle both.
            if (BuffLen == 0)
            {
                return (Int16)PR2_ErrorCode.PR_BAD_PARAMETER;
            }
            return PrtWrite(gPort.Global, buffer, BuffLen);
        }
        #endregion

        #region Set Attribute Function
        /**********************************************************************/
        /*******************SetAttribute ROUTINE*******************************/
        /**********************************************************************/
        public Int16 SetAttribute(PR2_Attributes Attrib, PR2_Action Action)
        {
            int ActionAttr;

            // Only SETATTRIBUTE maps to action 0; every other PR2_Action value maps to 1.
            if (Action == PR2_Action.SETATTRIBUTE)
                ActionAttr = 0;
            else
                ActionAttr = 1;

            return PrtSetAttrib(gPort.Global, (Int16)Attrib, ActionAttr);
        }
        #endregion

        #region SetSpecialDoc Function
        /**********************************************************************/
        /*******************SetSpecialDoc ROUTINE******************************/
        /**********************************************************************/
        public Int16 SetSpecialDoc(PR2_DocType doctype, int reserved, PR2_Action Action)
        {
            // Unlike SetAttribute, the action enum is passed by its raw numeric value.
            return PrtSetSpecialDoc(gPort.Global, (Int16)doctype, reserved, (Int16)Action);
        }
        #endregion

        #region SetPrinterSetting Function
        /**********************************************************************/
        /*******************SetPrtSet ROUTINE*******************************/
        /**********************************************************************/
        public Int16 SetPrtSet(PR2_CPI CPI, PR2_QUALITY QUALITY, Int16 LPI, Int16 LINENO, Int16 TOF)
        {
            DAT_FORM PrinterSettingConf = new DAT_FORM();

            // A complete settings block replaces the one from OpenPort, so fields not taken as
            // parameters fall back to the values below.
            PrinterSettingConf.cutter_pos = 0;
            PrinterSettingConf.doctype = SINGLEDOC;
            PrinterSettingConf.cpi = (byte)CPI;
            PrinterSettingConf.quality = (byte)QUALITY;
            PrinterSettingConf.lpi = LPI;
            PrinterSettingConf.lineno = LINENO;
            PrinterSettingConf.step_offset = TOF;
            // The left margin is 1 here, while both OpenPort overloads use 0; TOF is stored as
            // step_offset.
            PrinterSettingConf.Left_margin = 1;
            PrinterSettingConf.input_dev = 1;
            PrinterSettingConf.output_dev = 1;
            // The document type is always SINGLEDOC here, even after the serial OpenPort chose
            // BOOKH.
            return PrtSet(gPort.Global, ref PrinterSettingConf);
        }
        #endregion

        #region ReadDocWidth Function
        /**********************************************************************/
        /************************ReadWidthDoc ROUTINE***************************/
        /**********************************************************************/
        public Int16 ReadDocWidth(ref uint pDocWidth)
        {
            // The output is zeroed first, so the caller sees 0 if the driver writes nothing.
            pDocWidth = 0;
            return PrtReadWidth(gPort.Global, ref pDocWidth);
        }
        #endregion

        #region ReadDocLeftDistance Function
        /**********************************************************************/
        /************************ReadLeftMarginDoc ROUTINE**********************/
        /**********************************************************************/
        public Int16 ReadDocLeftDistance(ref uint pDocLeftDistance)
        {
            // Zeroed first for the same reason as in ReadDocWidth.
            pDocLeftDistance = 0;
            return PrtReadLeftDistance(gPort.Global, ref pDocLeftDistance);
        }
        #endregion

        #region GetDocStatus Function
        /**********************************************************************/
        /************************TestDoc PORT ROUTINE*************************/
        /**********************************************************************/
        public Int16 GetDocStatus(ref uint pDocStatus)
        {
            // Zeroed before the call; the raw status word from the driver is returned to the
            // caller unchanged.
            pDocStatus = 0;
            return PrtTestDoc(gPort.Global, ref pDocStatus);
        }
        #endregion

        #region ScanPlusWindow Function
        /// <summary>
        /// Scans up to two windows, one per side, each with its own coordinates in centimetres,
        /// into bitmap files; for both sides it makes two reads.
        /// </summary>
        public Int16 ScanPlusWindow(string nomeFile,
                                    PR2_ScanMode ScanMode,
                                    PR2_ImageBPP ImageBPP,
                                    PR2_ScanDPI DPI,
                                    PR2_AcquisitionType AcqType,
                                    Boolean AutomaticEject,
                                    float StartX_Front,
                                    float StartY_Front,
                                    float EndX_Front,
                                    float EndY_Front,
                                    float StartX_Rear,
                                    float StartY_Rear,
                                    float EndX_Rear,
                                    float EndY_Rear)
        {
            Int16 Result;
            System.Text.StringBuilder ImageFrontName = new System.Text.StringBuilder();
            System.Text.StringBuilder ImageRearName = new System.Text.StringBuilder();

            int MaxHeight;
            int MaxWidth;
            int Resolution;
            SCANNER_PLUS ScanCropFront = new SCANNER_PLUS();
            SCANNER_PLUS ScanCropRear = new SCANNER_PLUS();
            SCAN_SET_PLUS SetScanParameter = new SCAN_SET_PLUS();
            SCANNER_BMP_PLUS ScanBmp = new SCANNER_BMP_PLUS();

            // Unlike ScanPlus, the scanner setup is sent before any window is computed, so an
            // invalid ScanMode is rejected only after the setup has been applied.
            if (AutomaticEject) SetScanParameter.EjectType = SC_AUTOMATIC_EJECT;
            else SetScanParameter.EjectType = SC_MANUAL_EJECT;

            SetScanParameter.AcquisitionType = (Byte)AcqType;
            SetScanParameter.CisFrontType = SC_RED_GREEN;
            SetScanParameter.CisRearType = SC_RED_GREEN;
            SetScanParameter.ResolutionType = (Byte)DPI;
            if (ImageBPP == PR2_ImageBPP.BITS_PER_PIXEL_24)
                SetScanParameter.ColorOrder = COLOR_ORDER_RGB;
            else
                SetScanParameter.ColorOrder = COLOR_ORDER_GRAY;

            // A rejected setup returns at once and no window is read.
            Result = ScanSet_Plus(gPort.Global, ref SetScanParameter);
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }


            switch (DPI)
            {
                case PR2_ScanDPI.SC_RESOLUTION_200:
                    Resolution = SCAN_RESOLUTION_200;
                    MaxHeight = MAX_PAGE_HEIGH_200;
                    MaxWidth = MAX_PAGE_WIDTH_200;
                    break;

                case PR2_ScanDPI.SC_RESOLUTION_203:
                    Resolution = SCAN_RESOLUTION_203;
                    MaxHeight = MAX_PAGE_HEIGH_200;
                    MaxWidth = MAX_PAGE_WIDTH_200;
                    break;

                case PR2_ScanDPI.SC_RESOLUTION_300:
                    Resolution = SCAN_RESOLUTION_300;
                    MaxHeight = MAX_PAGE_HEIGH_300;
                    MaxWidth = MAX_PAGE_WIDTH_300;
                    break;

                case PR2_ScanDPI.SC_RESOLUTION_600:
                    Resolution = SCAN_RESOLUTION_600;
                    MaxHeight = MAX_PAGE_HEIGH_600;
                    MaxWidth = MAX_PAGE_WIDTH_600;
                    break;

                // Any other DPI value falls back to 200 dpi conversion and limits.
                default:
                    Resolution = SCAN_RESOLUTION_200;
                    MaxHeight = MAX_PAGE_HEIGH_200;
                    MaxWidth = MAX_PAGE_WIDTH_200;
                    break;
            }

            // The front window is built for SCAN_FRONT and SCAN_FRONT_REAR, and is marked as a
            // front-only scan in both cases.
            if ((ScanMode == PR2_ScanMode.SCAN_FRONT) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanCropFront.ScanMode = (Int16)PR2_ScanMode.SCAN_FRONT;
                ScanCropFront.LuminF = 100;
                ScanCropFront.SogliaF = 128;
                ScanCropFront.BitsPerPixelF = (Int16)ImageBPP;
                // Rear depth, brightness and threshold are also filled in the front structure.
                ScanCropFront.BitsPerPixelR = (Int16)ImageBPP;
                ScanCropFront.LuminR = 100;
                ScanCropFront.SogliaR = 128;
                // Same centimetre-to-pixel conversion as ScanPlus; for example, StartY_Front 1.27
                // at 300 dpi gives 12.7 / 25.4 * 300 = 150.
                ScanCropFront.startx = (int)(((StartX_Front * 10) / 25.4) * Resolution);
                ScanCropFront.starty = (int)(((StartY_Front * 10) / 25.4) * Resolution);
                ScanCropFront.endx = (int)(((EndX_Front * 10) / 25.4) * Resolution);
                ScanCropFront.endy = (int)(((EndY_Front * 10) / 25.4) * Resolution);
                if (ScanCropFront.endy > MaxHeight)
                    ScanCropFront.endy = MaxHeight;
                if (ScanCropFront.endx > MaxWidth)
                    ScanCropFront.endx = MaxWidth;
                // In-memory image fields are zeroed because this read writes files; nothing here
                // reads them back.
                ScanCropFront.pImageF = IntPtr.Zero;
                ScanCropFront.llImageF = 0;
                ScanCropFront.pImageR = IntPtr.Zero;
                ScanCropFront.llImageR = 0;

                // Only the front file name is set here; in SCAN_FRONT mode BitmapNameR keeps its
                // default.
                ImageFrontName.Append(nomeFile + "F.bmp");
                ScanBmp.BitmapNameF = ImageFrontName.ToString();

            }

            
            // The rear window is built separately and marked as a rear-only scan, so each read
            // covers a single side.
            if ((ScanMode == PR2_ScanMode.SCAN_REAR) || (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR))
            {
                ScanCropRear.ScanMode = (Int16)PR2_ScanMode.SCAN_REAR;
                ScanCropRear.LuminR = 100;
                ScanCropRear.SogliaR = 128;
                ScanCropRear.BitsPerPixelR = (Int16)ImageBPP;

                // Rear coordinates use the same conversion and are clamped to the same page limits
                // below.
                ScanCropRear.startx = (int)(((StartX_Rear * 10) / 25.4) * Resolution);
                ScanCropRear.starty = (int)(((StartY_Rear * 10) / 25.4) * Resolution);
                ScanCropRear.endx = (int)(((EndX_Rear * 10) / 25.4) * Resolution);
                if (gPort.HasADF)
                {
                    Int32 tmp = ScanCropRear.endx - ScanCropRear.startx;
                    ScanCropRear.endx = ScanCropRear.startx + tmp;
                }
                ScanCropRear.endy = (int)(((EndY_Rear * 10) / 25.4) * Resolution);
                if (ScanCropRear.endy > MaxHeight)
                    ScanCropRear.endy = MaxHeight;
                if (ScanCropRear.endx > MaxWidth)
                    ScanCropRear.endx = MaxWidth;

                // Only the rear in-memory fields are cleared on this structure.
                ScanCropRear.pImageR = IntPtr.Zero;
                ScanCropRear.llImageR = 0;

                ImageRearName.Append(nomeFile + "R.bmp");
                ScanBmp.BitmapNameR = ImageRearName.ToString();

            }


            
            // A single side is read as window 1 with flag 0, the same call shape ScanPlus uses.
            if (ScanMode == PR2_ScanMode.SCAN_FRONT)
            {
                Result = ScanRead_Plus(gPort.Global, ref ScanCropFront, ref ScanBmp, 1, SCAN_OUTPUT_FORMAT_FILE, 0);
            }


            else if (ScanMode == PR2_ScanMode.SCAN_REAR)
            {

                // The rear-only read uses the rear window structure and the same single-window
                // arguments.
                Result = ScanRead_Plus(gPort.Global, ref ScanCropRear, ref ScanBmp, 1, SCAN_OUTPUT_FORMAT_FILE, 0);

            }

            else if (ScanMode == PR2_ScanMode.SCAN_FRONT_REAR)
            {
  
                // Both reads declare two windows and share one ScanBmp; the front read passes flag
                // 1.
                Result = ScanRead_Plus(gPort.Global, ref ScanCropFront, ref ScanBmp, 2, SCAN_OUTPUT_FORMAT_FILE, 1);

                // PR_WRN_EOP from the front read still lets the rear read go ahead; any other
                // status ends the scan and is returned.
                if (Result == (Int16)PR2_ErrorCode.PR_OK || Result == (Int16)PR2_ErrorCode.PR_WRN_EOP)
                {
                    // The rear read passes flag 0, and its status, even PR_WRN_EOP, becomes the
                    // method's result.
                    Result = ScanRead_Plus(gPort.Global, ref ScanCropRear, ref ScanBmp, 2, SCAN_OUTPUT_FORMAT_FILE, 0);
                }
                
            }

            else return (Int16)PR2_ErrorCode.PR_BAD_PARAMETER;

            // Both paths return Result, so the caller gets the last read status unchanged.
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }
            return Result;
        }
        #endregion

        #region ReadId Function
        /**********************************************************************/
        /************************ReadId ROUTINE*********************************/
        /**********************************************************************/
        public Int16 Mnt_ReadId(ref string String1Out, ref string String2Out)
        {
            // Each builder gets capacity 12 (twice this constant) and starts as a single space.
            const Int16 MY_STRING_LEN = 6;
            Int16 Result;
            System.Text.StringBuilder devstring1 = new System.Text.StringBuilder(" ", MY_STRING_LEN * 2);
            System.Text.StringBuilder devstring2 = new System.Text.StringBuilder(" ", MY_STRING_LEN * 2);

            Result = MntReadID(gPort.Global, devstring1, devstring2);

            // On failure both outputs are set to twelve question marks, so callers can show a
            // placeholder while checking the returned status.
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                String1Out = String2Out = "????????????";
                return Result;
            }
            // On success the full builder contents are returned without trimming.
            String1Out = devstring1.ToString();
            String2Out = devstring2.ToString();

            return Result;
        }
        #endregion

        #region WriteId Function
        /**********************************************************************/
        /************************WriteId ROUTINE*******************************/
        /**********************************************************************/
        public Int16 Mnt_WriteId(string DeviceId)
        {
            Int16 Result;

            // The ID string goes to the driver unchanged; no length check is made here.
            Result = MntWriteID(gPort.Global, DeviceId);
            return Result;
        }
        #endregion

        #region Mnt_ReadCounter Function
        /**********************************************************************/
        /************************Mnt_ReadCounter ROUTINE***********************/
        /**********************************************************************/
        public Int16 Mnt_ReadCounter(Int16 Index1, ref int Dati, Int16 Index2)
        {
            Int16 Result;
            // The read goes into a local first so that Dati is updated only on success.
            int ReadData = 0;

            Result = MntReadCounter(gPort.Global, Index1, ref ReadData, Index2);

            // On failure Dati keeps the caller's value and the driver status is returned.
            if (Result != (Int16)PR2_ErrorCode.PR_OK)
            {
                return Result;
            }

            Dati = ReadData;

            return Result;
        }
        #endregion

        #region Mnt_ResetCounter Function
        /**********************************************************************/
        /************************Mnt_ResetCounter ROUTINE**********************/
        /**********************************************************************/
        public Int16 Mnt_ResetCounter(Int16 Index1, Int16 Index2)
        {
            Int16 Result;

            // Both indexes are passed through in the same order as in Mnt_ReadCounter.
            Result = MntResetCounter(gPort.Global, Index1, Index2);

            return Result;
        }
        #endregion

        #region ADF_SetStatus Function
        /**********************************************************************/
        /************************ADF_SetStatus ROUTINE*************************/
        /**********************************************************************/
        public Int16 ADF_SetStatus(int Status)
        {
            // Requests a feeder mode and waits for the device to report it, blocking the calling
            // thread while it polls.
            Int16 Response;
            Int16 loop = 0;
            uint curstat = 0;

            // Polling starts only if the mode request itself succeeds; otherwise its status is
            // returned at once.
            Response = PrtADF(gPort.Global, Status);
            if (Response == (Int16)PR2_ErrorCode.PR_OK)
            {
                // Each round sleeps one second, reads the status and sleeps one more second, so
                // ten rounds without a match block for about 20 seconds.
                do
                {
                    System.Threading.Thread.Sleep(1000);
                    Response = PrtGetADFStatus(gPort.Global, ref curstat);
                    // The loop stops on a read error or when the status equals the requested mode;
                    // a negative Status never matches the unsigned value.
                    if ((Response != (Int16)PR2_ErrorCode.PR_OK) || (curstat == Status))
                        break;
                    System.Threading.Thread.Sleep(1000);
                    // After the tenth round the loop ends even without a match.
                    loop++;
                } while (loop < 10);
            }
            // Returns the last driver status. A timeout without a match still returns PR_OK, so
            // callers cannot tell it apart from success by this value.
            return Response;
        }
        #endregion

        #region ADF_FlapPos Function
        /**********************************************************************/
        /************************ADF_FlapPos ROUTINE***************************/
        /**********************************************************************/
        public Int16 ADF_FlapPos(int Pos)
        {
            // The flap position is passed to the driver unchanged, and its status is returned.
            return PrtSetSorter(gPort.Global, Pos);
        }
        #endregion

        #region ADF_GetStatus Function
        /**********************************************************************/
        /************************ADF_GetStatus ROUTINE*************************/
        /**********************************************************************/
        public Int16 ADF_GetStatus(ref uint Status)
        {
            // Zeroed before the driver call, like the other read methods, so a silent driver
            // leaves 0.
            Status = 0;
            return PrtGetADFStatus(gPort.Global, ref Status);

        }
        #endregion

    }
    #endregion
}
