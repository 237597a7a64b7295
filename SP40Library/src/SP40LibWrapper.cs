/*
 * Makes the native sp40lib.dll callable from managed code as static P/Invoke declarations,
 * together with the numeric codes and the structures those functions exchange. Callers pick values
 * from the static fields, fill a struct, and pass it by reference or as a byte buffer into an
 * imported function. They then compare the uint it returns with the status fields. The managed
 * side keeps no state between calls; every call goes straight to the native library.
 */
using System.Runtime.InteropServices;


namespace SP40Library
{
    /// <summary>
    /// Every member is static, so an instance of this class carries nothing of its own; callers use
    /// the type name directly.
    /// </summary>
    public class SP40LibWrapper
    {
        /// <summary>
        /// These codes are public static fields rather than const. They are read at run time, any
        /// caller can reassign them, and they cannot be used as switch case labels, so compare them
        /// with if or equality checks.
        /// </summary>
        public static uint PRT_PAPER_NOTPRESENT = 0x00;
        public static uint PRT_PAPER_PRESENT = 0x01;
        public static uint PRT_PAPER_ALIGNED = 0x02;
        public static uint PRT_PAPER_INSERTED = 0x03;

        public static uint PRT_FORM_DOCUMENT = 0x00;
        public static uint PRT_FORM_PASSBOOK = 0x01;
        public static uint PRT_FORM_PASSBOOK_V = 0x02;

        public static uint PRT_ATTR_BOLDFACE = 1;
        public static uint PRT_ATTR_DOUBLEWIDTH = 2;
        public static uint PRT_ATTR_DOUBLEHEIGHT = 3;
        public static uint PRT_ATTR_QUADRUPLESIZE = 4;
        public static uint PRT_ATTR_UNDERSCORE = 5;
        public static uint PRT_ATTR_OVERSCORE = 6;
        public static uint PRT_ATTR_UNDEROVERSCORE = 7;
        public static uint PRT_ATTR_SUPERSCRIPT = 8;
        public static uint PRT_ATTR_SUBSCRIPT = 9;

        public static uint PRT_FONT_HSD = 1;
        public static uint PRT_FONT_DRAFT = 2;
        public static uint PRT_FONT_NLQ1 = 3;
        public static uint PRT_FONT_NLQ2 = 4;
        public static uint PRT_FONT_OCRB = 5;
        public static uint PRT_FONT_OCRA = 6;
        public static uint PRT_FONT_VHSD = 7;
        public static uint PRT_FONT_LQ2 = 8;
        /// <summary>
        /// Each italic code is its upright counterpart plus 10: DRAFT 2 becomes 12, NLQ1 3 becomes
        /// 13, NLQ2 4 becomes 14, and LQ2 8 becomes 18.
        /// </summary>
        public static uint PRT_FONT_DRAFT_IT = 12;
        public static uint PRT_FONT_NLQ1_IT = 13;
        public static uint PRT_FONT_NLQ2_IT = 14;
        public static uint PRT_FONT_LQ2_IT = 18;
        /// <summary>
        /// The two TrueType font codes sit at 10001 and up, well apart from the small bitmap font
        /// codes, so a range check can tell the two groups apart.
        /// </summary>
        public static uint PRT_FONT_TTF_COURIERNEW_7P = 10001;
        public static uint PRT_FONT_TTF_TAHOMA_8P = 10002;

        public static uint PRT_TTFPOS_LEFT = 0x1;
        public static uint PRT_TTFPOS_RIGHT = 0x2;
        public static uint PRT_TTFPOS_CENTER = 0x3;

        public static uint PRT_CPI_5 = 5;
        public static uint PRT_CPI_10 = 10;
        public static uint PRT_CPI_12 = 12;
        public static uint PRT_CPI_13 = 13;
        public static uint PRT_CPI_15 = 15;
        public static uint PRT_CPI_16 = 16;
        public static uint PRT_CPI_17 = 17;
        public static uint PRT_CPI_18 = 18;
        public static uint PRT_CPI_PS = 22;

        /// <summary>
        /// These values run opposite to their names: each value times its lines-per-inch count
        /// gives 240. For example, LPI_6 is 40 because 6 × 40 = 240, and LPI_3 is 80 because 3 × 80
        /// = 240.
        /// </summary>
        public static uint PRT_LPI_3 = 80;
        public static uint PRT_LPI_4 = 60;
        public static uint PRT_LPI_5 = 48;
        public static uint PRT_LPI_6 = 40;
        public static uint PRT_LPI_8 = 30;


        public static uint PRT_MAG_FMT_IBM3604 = 0x00;
        public static uint PRT_MAG_FMT_DINISO = 0x01;
        public static uint PRT_MAG_FMT_ANSI = 0x02;
        public static uint PRT_MAG_DISP_STANDARD = 0;
        public static uint PRT_MAG_DISP_PLUS10 = 10;
        public static uint PRT_MAG_DISP_PLUS20 = 20;
        public static uint PRT_MAG_NOTDUPLICATE = 0;
        public static uint PRT_MAG_DUPLICATE = 1;
        public static uint PRT_MAG_RETRY_1 = 1;
        public static uint PRT_MAG_RETRY_3 = 3;
        public static uint PRT_MAG_EOS_0F = 0x0f;
        public static uint PRT_MAG_EOS_0C = 0x0c;

        public static uint PRT_BAR_AREA_ALL = 0;
        public static uint PRT_BAR_AREA_UPPER_HALF = 1;
        public static uint PRT_BAR_AREA_LOWER_HALF = 2;

        public static uint PRT_BAR_DIRECTION_ALL = 0;
        public static uint PRT_BAR_DIRECTION_LEFTRIGHT = 1;
        public static uint PRT_BAR_DIRECTION_TOPBOTTOM = 2;
        public static uint PRT_BAR_DIRECTION_RIGHTLEFT = 3;
        public static uint PRT_BAR_DIRECTION_BOTTOMTOP = 4;

        public static uint PRT_IMAGE_TYPE_COLOR = 0;
        public static uint PRT_IMAGE_TYPE_GRAYSCALE = 1;
        public static uint PRT_IMAGE_TYPE_BW = 2;

        public static uint PRT_SCAN_DPI_100 = 100;
        public static uint PRT_SCAN_DPI_120 = 120;
        public static uint PRT_SCAN_DPI_200 = 200;
        public static uint PRT_SCAN_DPI_240 = 240;
        public static uint PRT_SCAN_DPI_300 = 300;
        public static uint PRT_SCAN_DPI_400 = 400;
        public static uint PRT_SCAN_DPI_600 = 600;

        /// <summary>
        /// Zero is the only success value. The error codes fall in numeric bands that follow their
        /// name stems: 10s for port and connection, 20s for parameters, 30s for device state, 40s
        /// for magnetic stripe, 50s for barcode, 60s for scanning and 90 for memory.
        /// </summary>
        public static uint PRT_SUCCESS = 0;
        public static uint PRT_ERR_NOTOPEN = 10;
        public static uint PRT_ERR_ALREADYOPEN = 11;
        public static uint PRT_ERR_NOTCONNECTED = 12;
        public static uint PRT_ERR_WRITEPORT = 13;
        public static uint PRT_ERR_READPORT = 14;
        public static uint PRT_ERR_TIMEOUT = 15;
        public static uint PRT_ERR_INVALIDPARAM = 20;
        public static uint PRT_ERR_NOTSUPPORTED = 21;
        public static uint PRT_ERR_BUFFERSIZE = 22;
        public static uint PRT_ERR_BUSY = 30;
        public static uint PRT_ERR_OFFLINE = 31;
        public static uint PRT_ERR_COVEROPEN = 32;
        public static uint PRT_ERR_PAPERJAM = 33;
        public static uint PRT_ERR_UNKNOWN = 39;
        public static uint PRT_ERR_MAGWRITE = 40;
        public static uint PRT_ERR_MAGREAD = 41;
        public static uint PRT_ERR_NOMAGDATA = 42;
        public static uint PRT_ERR_BARREAD = 51;
        public static uint PRT_ERR_NOBARDATA = 52;
        public static uint PRT_ERR_SCAN = 60;
        public static uint PRT_ERR_SCANWRITEFILE = 61;
        public static uint PRT_ERR_NOMEMORY = 90;

        /// <summary>
        /// Enum-style names for the form and status values, valued from the constants above where
        /// one exists.
        /// </summary>
        public enum PRINTFORM : uint { RECEIPT = 3 }
        /// <summary>
        /// Enums do not convert implicitly to uint, so each value needs a cast before it goes into
        /// a struct field or a call. Their numbers are raw: PRINTPITCH.CPI16 is 16, matching
        /// PRT_CPI_16, while PRINTLINE.LPI40 is 40, which equals PRT_LPI_6 rather than a 40-line
        /// count.
        /// </summary>
        public enum PRINTFONT : uint { CG = 11 }
        public enum PRINTPITCH : uint { CPI16 = 16 }
        public enum PRINTLINE : uint { LPI40 = 40 }
        public enum PRINTTOF : uint { TOF120 = 120 }
        public enum PRINTLEFT : uint { LM2 = 2 }
        public enum PRINTRETVAL : uint { PRT_SUCCESS = 0 }
        public enum PRINTBARCODERET : uint { PRT_BAR_SUCCESS = 0 }

        /// <summary>
        /// None of these structs has a StructLayout attribute, so C# applies sequential layout by
        /// default and marshals the fields in declared order. Reordering, adding or retyping a
        /// field changes the memory the native function reads.
        /// </summary>
        public struct EXTENTS
        {
            public uint dwWidth;
            public uint dwLength;
        }

        /// <summary>
        /// Seven 4-byte fields, so 28 bytes are passed by reference to PrtSetForm.
        /// </summary>
        public struct PRTFORM
        {
            public uint dwType;
            public uint dwFont;
            public uint dwCPI;
            public uint dwLPI;
            public uint dwTOF;
            public uint dwLM;
            public uint dwLines;
        }

        /// <summary>
        /// Filled by the caller and passed by reference to PrtMagSetting; it is six uints, or 24
        /// bytes.
        /// </summary>
        public struct MAGFMT
        {
            public uint dwFormat;
            public uint dwDisp;
            public uint dwDuplic;
            public uint dwRetries;
            public uint dwEOS;
            public uint dwWidth;
        }

        /// <summary>
        /// Passed by reference to PrtSetBarRe; it is two uints in declared order.
        /// </summary>
        public struct PRTBAR
        {
            public uint dwArea;
            public uint dwDirection;    
        }

        /// <summary>
        /// Ten 4-byte fields, 40 bytes in total. The same layout goes to both PrtScanToFile and
        /// PrtBarRead_ScanToFile.
        /// </summary>
        public struct SCANPARM
        {
            public uint dwSize;
            public uint dwResolution;
            public uint dwImageType;
            public uint dwThreshold;
            public uint dwScanSide;
            public uint dwFileFormat;
            public uint dwAreaXs;
            public uint dwAreaYs;
            public uint dwAreaXe;
            public uint dwAreaYe;

        }

        /// <summary>
        /// Every import uses the StdCall convention and ANSI string marshalling. The DLL is loaded
        /// at the first call to any of these functions. A missing DLL or export surfaces then as
        /// DllNotFoundException or EntryPointNotFoundException, not at startup.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtOpen(string lpszPortName);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtClose();

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtReset();

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtStatus();

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtLoad();

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtEject();

        /// <summary>
        /// A ref uint passes the address of the caller's variable, so its value after the call is
        /// whatever the native side wrote there.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtPaperStatus(ref uint lpPaperStat);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtMediaExtents(ref EXTENTS lpExtents);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtSetForm(ref PRTFORM lpPrtForm);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtSetAttribute(uint dwAttr);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtCancelAttribute(uint dwAttr);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtSetFont(uint dwFont);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtSetCPI(uint dwCPI);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtSetLPI(uint dwLPI);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtPosAbsV(int nPos);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtPosAbsH(int nPos);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtPosRelV(int nPos);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtPosRelH(int nPos);

        /// <summary>
        /// A byte array is blittable, so it is pinned and passed as a pointer to its first element.
        /// dwLen is passed separately, and the marshaller does not check it against the array's
        /// actual length.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtWrite(byte[] lpData, uint dwLen);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtMagSetting(ref MAGFMT lpMagFmt);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtMagWrite(byte[] lpData, uint dwLen);

        /// <summary>
        /// lpLen is passed by address, so the native side can both read it and write back through
        /// it. Read it after the call rather than assuming it still holds the input value.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtMagRead(byte[] lpData, ref uint lpLen);

        /// <summary>
        /// A ref byte parameter passes the address of a single byte. To hand over a whole buffer,
        /// pass ref array[0]; passing a lone byte variable exposes only that one byte.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]

        public static extern uint PrtIOControl(uint dwCtrl, ref byte lpOutData, uint dwOutLen, ref byte lpInData, ref uint lpInLen);

        /// <summary>
        /// Same pointer-to-first-byte convention as PrtIOControl, with an output length and an
        /// in/out input length.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]

        public static extern uint PrtDirectIO(ref byte lpOutData, uint dwOutLen, ref byte lpInData, ref uint lpInLen);

        /// <summary>
        /// The font data again goes as ref to its first byte, with dwLen giving the byte count.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtUserDefFont(uint dwCode, ref byte lpData, uint dwLen);

        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtSetBarRe(ref PRTBAR lpBar);

        /// <summary>
        /// The data buffer is pinned as for PrtWrite. lpLen and lpDirection are both passed by
        /// address, so both can carry values back.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtBarRead(byte[] lpData, ref uint lpLen, ref uint lpDirection);

        /// <summary>
        /// lpPath is converted to the ANSI code page, so characters that code page cannot represent
        /// do not reach the native side unchanged.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtScanToFile(ref SCANPARM lpScanParm, string lpPath);

        /// <summary>
        /// Combines the barcode read parameters of PrtBarRead with the scan parameters and path of
        /// PrtScanToFile in one call. The same marshalling rules apply to each argument.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtBarRead_ScanToFile(byte[] lpData, ref uint lpLen, ref uint lpDirection, ref SCANPARM lpScanParm, string lpPath);
        
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtFlushBuffer();
        

        /// <summary>
        /// lpText is marshalled as an ANSI string, and the two uints are passed by value.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtSetText(string lpText, uint dwPosition, uint Align);


        /// <summary>
        /// The length is passed by address as a signed int here, while PrtGetId uses uint, so
        /// callers need a variable of the matching type for each.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtGetFwVersion(byte[] lpVersion, ref int lpMaxChars);


        /// <summary>
        /// The byte buffer is pinned and lpMaxChars is passed by address, so both can be changed by
        /// the native side.
        /// </summary>
        [DllImport("sp40lib.dll", CharSet= CharSet.Ansi, CallingConvention= CallingConvention.StdCall)]
        public static extern uint PrtGetId(byte[] lpData, ref uint lpMaxChars);
    }
}
