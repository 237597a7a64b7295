using System;
using System.Runtime.InteropServices;

namespace Midetia.Banking.WrapperPr2
{
    /////////////////
    //Error Code
    /////////////////
    public enum PR2_ErrorCode : short
    {
        /// <summary>
        /// Values are shorts returned by the printer driver. 0 is success and codes 600 and up are
        /// errors or warnings, so callers must compare exact values instead of ranges.
        /// </summary>
        PR_OK                       = 0,      // No Error
    
        PR_NO_OPEN                  = 600,    // Module is  not Open
        PR_ALR_OPEN                 = 601,    // Module is already Open
        PR_ABORTED                  = 602,    // Execution is aborted
        PR_NO_MEMORY                = 603,    // No memory available
        PR_NOT_OWNED                = 604,    // Resource is not Owned
        PR_BIM                      = 605,    // Error in the BIM used
        PR_BUSY                     = 606,    // Device busy
        PR_NOT_SET                  = 607,    // EasyPr driver not setupped module
        PR_SWITCHED_OFF             = 608,    // MPS switched off by operator
        PR_NOT_SUPPORTED            = 609,    // Triple MPS not supported

        PR_ERR_COMMAPI              = 650,      // COMMAPI error
	    PR_BAD_RESPONSE			    = 651,      // Response received is bad
	    PR_BAD_PARAMETER		    = 652,      // Wrong parameter to command
	    PR_BADBUF			        = 653,      // Bad buffer
	    PR_DOSDEVICE_ERROR          = 654,      // Dos device error
	    PR_PORT_BUSY                = 655,      // Device is busy
	    PR_RX_OVERRUN               = 662,      // Overrun in reception
	    PR_PARITY_ERR               = 663,      // Parity Error
	    PR_FRAMING_ERR              = 664,      // Framing error
	    PR_TX_OVERRUN               = 665,      // Overrun in transmission
	    PR_RX_BREAK                 = 666,      // Break
	    PR_TX_ERR                   = 667,      // Generic transmistting error

        PR_HUNG			        = 710,      // Hung detetctor error
        PR_DISCONNECTED		    = 711,      // Printer switched off
        PR_PAPJAM			        = 713,      // Paper Jam
        PR_ERR_MICR			    = 714,      // MICR reading error
        PR_ERR_CUTTER		        = 715,      // Cutter error
        PR_NULLEN			        = 800,      // Ent. Null                          
	    PR_NOMAGN			        = 801,      // Ent. Null                          
	    PR_ERR_STRIPE		        = 802,      // Stripe error
	    PR_NOOCR			        = 803,      // Ocr Required
	    PR_NOJRNL			        = 804,      // Journal Required
	    PR_NOASF			        = 805,      // Automatic Forms presenter Required
	    PR_NOACF			        = 806,      // Automatic Cheques Forms presenter Required
        /// <summary>
        /// 797 to 799 and 842 to 843 sit outside the 800 series, so a numeric range check would
        /// miss these device-absent codes.
        /// </summary>
        PR_NOSORTERS	 	        = 799,      // Sorters not present
        PR_NOSCANNER		        = 807,      // Scanner not present
        PR_NOSCANNER_REAR	        = 842,      // Scanner not present
        PR_NOSCANNER_FRONT	    = 843,      // Scanner not present
	    PR_NOCHEQUE			    = 808,      // Cheque not present
	    PR_NOMICR			        = 797,      // MICR not present
	    PR_NOBARCODE			    = 798,      // Barcode not present
	    PR_NOBADGE			    = 809,      // Badge not present
	    PR_LOCAL			        = 810,      // Print code for local printing
	    PR_ERR_LINE			    = 811,      // Line parameter error
	    PR_CARTER			        = 812,      // Jam to magnetic
	    PR_STRIPE_NODATA		    = 813,      // No data in stripe
	    /// <summary>
	    /// Codes named WRN or BDG are warnings. Treating every nonzero code as fatal would stop
	    /// jobs on these.
	    /// </summary>
	    PR_WRN_EOP		   	    = 814,      // Warning form approaching End Of Page
        PR_NO_DOC            	    = 815,      // No document in printer
        PR_BAD_COMMAND		    = 816,	    // Wrong command to device 

 	    PR_HWERR			        = 817,      // Hardware error
        PR_TXTIMEOUT                = 819,      // Send timeout expired
        PR_RXTIMEOUT                = 820,      // Read timeout expired

        PR_ERRTYPE                  = 821,      // Strip writing error
        PR_BADSTRIP                 = 822,      // Strip writing not effective
        PR_WRN_LOCCART              = 830,      // Local cartridge 
        PR_WRN_JOURNAL              = 831,      // Ockjam to OCR
        PR_WRN_SOF              	 = 832,      // OCR Start of Form  still T4 only 
        PR_WRN_DOC            	     = 833,      // OCR Form position  still T4 only
        PR_WRN_RECEIPT              = 834,      // OCR Receipt  position  still T4 only

        PR_BDG_PRESENT              = 840,      // Badge present in jam
        PR_DOC_NOT_ALIGNED          = 841,      // Document not aligned for reading
        
        /// <summary>
        /// 1000 and up are above the driver ranges and refer to OCR processing.
        /// </summary>
        OCR_PROC_ERR                = 1000,     // OCR raw data process failed
        OCR_BAD_PARAMETER           = 1001,     // wrongly set OCR properties
    }



    /////////////////////////
    // Serial Port Parameter Definitions
    /////////////////////////
    
    public enum SERIAL_BAUD : int
    {
        BAUD_9600 = 9600,
        BAUD_19200 = 19200,
        BAUD_38400 = 38400,
        BAUD_57600 = 57600,
        BAUD_115200 = 115200
    }
    public enum SERIAL_BITS : byte
    {
        BITS_7 = 7,
        BITS_8 = 8
    }
    public enum SERIAL_PARITY : byte
    {
        /// <summary>
        /// Members are stored as single ASCII bytes. Even parity uses 'D', not 'E', so the byte
        /// value must not be changed to a letter that looks more natural.
        /// </summary>
        PARITY_NONE = (byte)'N',
        PARITY_ODD = (byte)'O',
        PARITY_EVEN = (byte)'D'
    }

    public enum SERIAL_STOP : byte
    {
        STOP_1 = 1,
        STOP_2 = 2
    }

    ///////////////////////
    // MAGNETIC Parameter Definitions
    ///////////////////////
    public enum PR2_MagneticStripeType : short
    {
        IBM3604 = 0,               //  Horizontal only
        DINISO = 1,                //  Vertical only
        ANSI = 2                   //  Horizontal/Vertical
    }

    ///////////////////////
    // PRINTING Parameter Definitions
    ///////////////////////
    public enum PR2_QUALITY : byte
    {
        /// <summary>
        /// Member values are device quality codes and are not in cpi order. The trailing comments
        /// give the pitch each quality prints at.
        /// </summary>
        PRT_DRAFT0      = 0,	        // 10 cpi 
        PRT_HSD         = 1,	        // 10 cpi
        PRT_DRAFT2      = 2,	        // 15 cpi 
        PRT_NLQ         = 3,	        // 10 cpi
        PRT_NLQ2IT      = 6,	        // 10 cpi
        PRT_DRAFTIT     = 7,	        // 10 cpi 
        PRT_OCRB        = 9,	        // 10 cpi
        PRT_OCRA        = 10,	        // 10 cpi
        PRT_NLQ2        = 14,	        // 12 cpi 
        PRT_VHSD        = 15,	        // 17.1 cpi 
        PRT_LQ2         = 17,	        // 12 cpi
        PRT_NLQ1IT      = 18,	        // 15 Cpi
        PRT_LQ2IT       = 20,	        // 12 cpi
    }
    public enum PR2_CPI : byte    
    {
        /// <summary>
        /// Values are device codes, not pitches. For example CPI10 is 60 while CPI15 is 3, so a
        /// value must never be worked out from a pitch number.
        /// </summary>
        CPIDFLT   = 0,		            // Default 8 pt code
	    CPI05	  = 9,		            // 5 CPI 
	    CPI10	  = 60,		            // 10 CPI 
	    CPI12	  = 61,		            // 12 CPI 
	    CPI15	  = 3,		            // 15 CPI 
	    CPI16_6   = 62,		            // 16.6 CPI 
 	    CPI17_1	  = 6,		            // 17.1 CPI 
        CPIPROP   = 1                   // Proportional
    }
    public enum PR2_CHARSET : short
    {

        /// <summary>
        /// -1 keeps the setting already held by the printer. The other members are device table
        /// codes, with gaps that must be left as they are.
        /// </summary>
        Printer_Setup           = (-1),
        International1          = 0,
        International2          = 10,
        Germany                 = 20,
        Portugal                = 30,
        Spain_1                 = 40,
        Denmark_Norway          = 50,
        France                  = 60,
        Italy                   = 70,
        Sweden_Finland          = 80,
        Switzerland             = 90,
        Great_Britain           = 100,
        USA_ASCII               = 110,
        Greece                  = 140,
        Israel                  = 150,
        Spain_2                 = 170,
        USSR                    = 180,
        Yugoslavia              = 200,
        Midetia_TCV_370        = 410,

        Canada                  = 500,
        SDC                     = 510,
        Turkey                  = 520,
        Arabic                  = 530,  //Arabia Saudita - 1256 - 504 + SWAP ARABO
        CIBC                    = 540,  //Bulgaria - 1251 - 480

        ISO_8859_1_Latin_1      = 600,
        ISO_8859_9_Latin_5      = 602,
        ISO_8859_2_Latin_2      = 605,
        ISO_8859_5_Cyrillic     = 615,
        ISO_8859_15_Latin_9_euro =617,
        ISO_8859_6_Latin_Arabic = 620,
        ISO_8859_7_Greek        = 623,
        ISO_8859_8_Hebrew       = 625,
        PC_1252_WIN_Latin_1     = 640,
        PC_1252_WIN_Latin_2     = 645,

        OLI_UNIX                = 680,

        PC_437_International    = 700,
        PC_220_Spain_2          = 701,

        PC_865_Nordic           = 710,
        PC_Denmark_Norway       = 711,
        PC_Denmark_OPE          = 712,

        PC_860_Portugal         = 720,
        PC_863_Canadian_French  = 730,
        PC_850_Latin_1          = 740,
        PC_858_Latin_1_euro     = 741,
        PC_857_Turkish_Latin_5  = 742,
        PC_852_Latin_2          = 750,
        PC_851_Greek            = 770,
        PC_210_Greek            = 771,
        PC_855_Cyrillic         = 780,
        PC_862_Hebrew           = 781,
        PC_864_Arabic           = 782,
        PC_866_Cyrillic         = 783
    }

    ///////////////////////////////
    // CONFIGURATION DEFINITIONS
    ///////////////////////////////
    public struct DAT_CONF
    {						
	    public int	prtype;		// printer type
	    public int	devmode;	// device connected to the com
	    public int	int_opts;	// internal options (devices)
	    public int	ext_opts;	// external options
	    public int	cheque_devs;	// cheque devices
        public int  primarydev;     // primary device under control
        public int	strip_type;	// type of strip
        public int	align_type;	// type of alignment
    }


    ///////////////////////
    // FORMS/PROPERTY Parameter Definitions
    ///////////////////////
    public struct DAT_FORM
    {				
	    public	byte	doctype;		
	    public	byte	cpi;
	    public	short	quality;
	    public	short	lpi;
	    public	short	lineno;
        public	short	step_offset;	// distance from window
	    public	short	Left_margin;	// left margin distance in points
	    public	short	input_dev;
	    public	short	output_dev;
	    public	short	cutter_pos;
    }

    ///////////////////////
    // FORMS/PROPERTY Parameter Definitions
    ///////////////////////
    public enum PR2_DocType : short
    {
        TRANSPARENT_BORDER = 1,
        SLOW_MOTION = 2,
        IGNORE_JAM = 3
    }


    public enum PR2_Action : short
    {
        SETATTRIBUTE = 1,
        CLEARATTRIBUTE = 0
    }

    public enum PR2_Attributes : short
    {
        DBLWIDTH = 51,
        DBLHEIGHT = 100,
        BOLDFACE = 40,
        UNDERSCORE = 53,
        OVERSCORE = 56,
        UNDROVRSCORE = 57,
        SUPERSCRIPT = 54,
        SUBSCRIPT = 55,
        DBLHEIGHT1 = 0,
        INTERSPACE = 1
    }
    /// <summary>
    /// BufRead is marshalled inline as a fixed 2100-character field, so longer data is truncated.
    /// LenData gives how much of it is valid.
    /// </summary>
    public struct BUFREAD
    {
        public Int32 LenData;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2100)]
        public string BufRead;  
    }

    /// <summary>
    /// Values 4 to 7 are the ADF-present bit 0x04 ORed onto states 0 to 3. For example 0x06 is 0x04
    /// | DOCREADY.
    /// </summary>
    public enum PR2_DOCSTATUS : uint
    {
        DOCABSENT   = 0x00,
        DOCEJECTED  = 0x01,
        DOCREADY    = 0x02,
        DOCPRESENT  = 0x03,
        ADF_DOCPRESENT = 0x04,
        ADF_DOCPRESENT_PR_DOCEJECTED = 0x05,
        ADF_DOCPRESENT_PR_DOCREADY = 0x06,
        ADF_DOCPRESENT_PR_DOCPRESENT = 0x07
    }

    public enum  PR2_Position : short
    {
        VERTICAL = 0,
        HORIZONTAL = 1,
    }

	    /// <summary>
	    /// Parity, Data and Stop take the byte values of SERIAL_PARITY, SERIAL_BITS and
	    /// SERIAL_STOP. Baud is Int16, so 57600 and 115200 do not fit.
	    /// </summary>
	    public struct SETUPPRT {
		    public Int16	Baud;	        // Baud rate
		    public byte	Parity;	        // Parity
		    public byte	Data;	        // Data bit
		    public byte	Stop;	        // Stop bit
		    public byte	Devmode;        // device Mode 0=procurve - 1= pcitlp
    };



    ///////////////////////
    // SECURITY Parameter Definitions
    ///////////////////////
    public struct MICRFORM {       
	    public byte	retries;
	    public byte	font;           // character font   
	    public byte	space_detect;   // error reading
	    public byte	autom;          // manual/automatic
    }

    public struct MAGNETICFORMH {  
	    public Int32	type;		    // BCD 4bit,7bit,5bit,6bit,8bit,etc...	
	    public Int32   displacement;	// vertical displacemt in points
	    public Int32   duplication;	    // Duplication 
	    public Int32   retries;		    // number of retries on reading errors
	    public Int32   EndOfSentinel;	// write end? making new end of sentinel
	    public Int32   width;		    // width of track
    };

    public struct MAGNETICFORMV  {
	    public Int32   retries;		    // number of retries on reading errors
        public Int32   density;		    // Density in ppi
    };

    /// <summary>
    /// uint and UInt32 are the same type, so both counts are 32-bit unsigned in the native layout.
    /// </summary>
    public struct RESPINFO {
	    public byte first_char;		 // First character
	    public byte terminator_char; // terminator character		
	    public uint expected_chars;  // expected chars
	    public UInt32 timeout;       // timeout in seconds
    };
  


    public enum PR2_ImageBPP : short
    {
        BITS_PER_PIXEL_1 = 1,       // 1 bit per pixel
        BITS_PER_PIXEL_4 = 4,       // 4 bits per pixel
        BITS_PER_PIXEL_8 = 8,       // 8 bits per pixel
        BITS_PER_PIXEL_24 = 24      // 24 bits per pixel
    }

    public enum PR2_ScanMode : short
    {
        SCAN_FRONT = 0,             // Front 
        SCAN_REAR = 1,              // Rear
        SCAN_FRONT_REAR = 2,        // Front & Rear
    }


    /// <summary>
    /// Members are device codes 1 to 4, not DPI values. SC_RESOLUTION_300 is 3, not 300.
    /// </summary>
    public enum PR2_ScanDPI : short

    {
        SC_RESOLUTION_203 = 1,
        SC_RESOLUTION_200 = 2,
        SC_RESOLUTION_300 = 3,
        SC_RESOLUTION_600 = 4,
    }

    public enum PR2_AcquisitionType : short
    {
        SC_REAR_FORWARD_FRONT_FORWARD = 1,
        SC_REAR_FORWARD_FRONT_REVERSE = 2,
        SC_REAR_REVERSE_FRONT_FORWARD = 3,
        SC_REAR_REVERSE_FRONT_REVERSE = 4,
    }
   

    public enum PR2_MicrFont : byte
    {
        MICR_CMC7ALPHA = 0,
        MICR_E13B = 1,
        MICR_CMC7NUM = 2
    }

    /// <summary>
    /// Values 1 and 7 to 9 are device output codes, not a sequence.
    /// </summary>
    public enum PR2_EjectDev : short
    {
        FRONT = 1,
        REAR = 7,
        SORTER1 = 8,        // not used
        SORTER2 = 9,        // not used
    }

    /* Structures for Scanner */
    public struct SCANNER_PLUS
    {
        public int BitsPerPixelF;
        public int LuminF;
        public int SogliaF;
        public int BitsPerPixelR;
        public int LuminR;
	    public int SogliaR;
	    public int ScanMode;	/* front, front & rear */
	    public int startx;
	    public int starty;
	    public int endx;
	    public int endy;
        public IntPtr pImageF;
	    public int llImageF;
        public IntPtr pImageR;
	    public int llImageR;
        public int NumLinesRead;
        public int ReplyCode;
    };

    /// <summary>
    /// Bitmap names are fixed 512-character inline fields, and longer paths are cut off when
    /// marshalled.
    /// </summary>
    public struct SCANNER_FULL_PLUS
    {
        public int BitsPerPixelF;
        public int LuminF;
        public int SogliaF;
        public int BitsPerPixelR;
        public int LuminR;
        public int SogliaR;
        public int ScanMode;	/* front, front & rear */
        public int Width;
        public int Height;
        public int Reserved;
        public IntPtr pImageF;
        public int llImageF;
        public IntPtr pImageR;
        public int llImageR;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string BitmapNameF;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string BitmapNameR;
    }

    public struct SCANNER_BMP_PLUS
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string BitmapNameF;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string BitmapNameR;
    }

    /* Structure for Scanner Settings */
    public struct SCAN_SET_PLUS
    {
        public byte EjectType;
        public byte AcquisitionType;
        public byte CisFrontType;
        public byte CisRearType;
        public byte ResolutionType;
        public byte ColorOrder;
    }



	    /// <summary>
	    /// Each version field is marshalled inline as 8 characters, including the terminating null
	    /// for ByValTStr.
	    /// </summary>
	    public struct _FIRMWAREID {
		    //  Firmware release
		    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string FwRelease;    // Firmware Release
		    //  version
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
		    public string FwVersion;    // Firmware Version
		    //  Char Generator
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
		    public string CharGenVer;   // Char Generator
	    };


} // End namespace
