/*
 * Holds a print bar's area and direction as two unsigned integers.
 */
using System;

public class PrintBar
{
    public UInt32 Area;
    public UInt32 Direction;
};
