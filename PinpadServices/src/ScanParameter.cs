using System;
using System.Runtime.InteropServices;

/// <summary>
/// Ten 32-bit fields in sequence give 10 × 4 = 40 bytes, which is the value Size would hold.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class ScanParameter 
{
    // structure size.
    public UInt32   Size;                 
    // scan resolution (low, medium, high, others)
    public UInt32 Resolution;	
    // output image type
    public UInt32 ImageType;
    // binarization threshold (for image type=bitmap)
    public UInt32   Threshold;	
    // scan side (front, back, double-side)
    public UInt32 ScanSide;	
    // specifies the format of scanned image
    public UInt32 Format;		
    // Values for X and Y scan area start and end
    public UInt32 ScanAreaXs;
    /// <summary>
    /// Both start coordinates come before both end coordinates, so keep this order.
    /// </summary>
    public UInt32 ScanAreaYs;
    public UInt32 ScanAreaXe;
    public UInt32 ScanAreaYe;
};
