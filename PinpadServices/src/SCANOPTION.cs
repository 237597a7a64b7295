using System;
using System.Runtime.InteropServices;

/// <summary>
/// Four 32-bit fields in sequence give 4 × 4 = 16 bytes for dwSize.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class SCANOPTION
{
    public UInt32 dwSize;       // this structure size.
    public UInt32 dwScanOption1;       // scan size(A4, B5, A5 and etc.)
    public UInt32 dwScanOption2;       // scan resolution.   
    public UInt32 dwScanOption3;       // binarization threshold value
};
