/*
 * Declares P/Invoke bindings to the native OLImageProc.dll, along with two enums: one for the
 * integer codes the library returns and one for image formats. Every binding is a static extern
 * that returns an int, which callers compare against OLImageProc_ErrorCode. The class keeps no
 * managed state, so any state carried between calls lives inside the native library. Strings cross
 * the boundary as ANSI, null-terminated LPStr.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
																		
namespace Midetia.Banking.OLImageProc
{
    /// <summary>
    /// Return codes from the native functions. 0 means success, so callers test for OL_ImageProc_OK
    /// rather than for non-zero.
    /// </summary>
    public enum OLImageProc_ErrorCode
    {
        OL_ImageProc_OK = 0,
	    OL_ImageProc_FAIL=1,
	    OL_ERROR_OCR_NOT_FOUND=2,
	    OL_ERROR_OCR_LOAD=3,
	    OL_ERROR_OCR_INITIALIZE=4,
        OL_ERROR_OCR_LICENSE=5,
        OL_ERROR_LOW_MEMORY=6,
        OL_ERROR_MODELS_PATH=7,
        OL_ERROR_MODEL_NOT_FOUND=8,
        OL_ERROR_INV_PARAMETER=9,
        OL_ERROR_NOT_INITIALIZED=10,
        OL_WARNING_OCR_BAD_CODE=11,	
        OL_ERROR_NO_IMAGE_LOADED=12,
	    OL_ERROR_OCR_EMPTY=13,
	    OL_WARNING_BARCODE_BAD_CODE = 14,
	    OL_WARNING_UNHANDLED_OCR_ERROR = 15,

        OL_ERROR_NO_MIDETIA_FOUND = 99,
    }

    /// <summary>
    /// Negative and positive values are mixed here. No signature uses this enum, so a caller must
    /// cast a member to int, as in (int)OLImageProc_ImageFormat.OL_MODE_JPG for -2.
    /// </summary>
    public enum OLImageProc_ImageFormat
    {
        OL_MODE_BMP = (-10),
        OL_MODE_PNG = (-6),
        OL_MODE_PDF = (-3),
        OL_MODE_JPG = (-2),
        OL_MODE_TIFF = (-1),
        OL_MODE_TIFF4 = 4,        
        OL_MODE_TIFF5 = 5,       
        OL_MODE_TIFF6 = 6,       
        OL_MODE_TIFF7 = 7,    
        OL_MODE_TIFF_PACKBITS = 32773,
        OL_MODE_JP2 = (-8)
    }

    /// <summary>
    /// No access modifier, so the class is internal and these bindings can only be called from
    /// inside this assembly.
    /// </summary>
    class IMAGEPROCAPI
    {
        /// <summary>
        /// CharSet.Ansi with LPStr converts the key to the system ANSI code page, so characters
        /// outside that code page are not passed through unchanged.
        /// </summary>
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Init([MarshalAsAttribute(UnmanagedType.LPStr)] string key);
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_InitEx([MarshalAsAttribute(UnmanagedType.LPStr)] string key, [MarshalAsAttribute(UnmanagedType.LPStr)] string Path);

        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Free();

        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Put_File([MarshalAsAttribute(UnmanagedType.LPStr)] string bmpfile);

        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Put_BMP(IntPtr pBmp, int lenghtBmp);

        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Put_DIB(IntPtr pBmp);

        /// <summary>
        /// Both ref ints are passed by address, so the native code writes its results straight into
        /// the caller's variables.
        /// </summary>
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_SaveMemory(int CompType, int Append, ref int pFile, ref int FileSize);

        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Set_Models_Path([MarshalAsAttribute(UnmanagedType.LPStr)] string modelpath);

        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Set_OCR_Type([MarshalAsAttribute(UnmanagedType.LPStr)] string ocrtype);
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Set_Active_OCR_Type([MarshalAsAttribute(UnmanagedType.LPStr)] string ocrtype);

        /// <summary>
        /// The caller must create the StringBuilder with enough capacity beforehand, because the
        /// native code writes into that fixed buffer. The text and Rotation are copied back after
        /// the call returns.
        /// </summary>
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Get_OCR_String([MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder OCRstring, ref int Rotation);
        /// <summary>
        /// Two caller-sized buffers are filled here, one for each string, and Rotation is written
        /// back by reference.
        /// </summary>
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Get_ExOCR([MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder OCRstring, [MarshalAsAttribute(UnmanagedType.LPStr)] StringBuilder ExOCRstring, ref int Rotation);

        /// <summary>
        /// Takes plain ints, so the format enum is cast to int before the call.
        /// </summary>
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Set_Conv_Type(int ImageFormat, int JPEGQual);
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Rescale(int ScaleX, int scaleY, int ScaleToGray);
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_SetDPI(int DPIX, int DPIY);
        //Rotazione
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Rotation(int RotDegree);
        [DllImport("OLImageProc.dll", CharSet = CharSet.Ansi)]
        public static extern int OL_Save_File([MarshalAsAttribute(UnmanagedType.LPStr)] string filename);
    }
}
