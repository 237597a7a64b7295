/*
 * Document print settings, with fields kept in declared order for marshalling to unmanaged code.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
public class DocumentFormat
{
    public UInt32 DocumentType;
    public UInt32 Font;
    public UInt32 CPI;
    public UInt32 LPI;
    public UInt32 ToF;
    public decimal LeftMargin;
    public UInt32 PageLines;
}
