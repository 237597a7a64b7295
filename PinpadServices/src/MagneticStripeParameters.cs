/*
 * Magnetic stripe settings held as unsigned fields, with no explicit layout attribute.
 */
using System;

public class MagneticStripeParameters
{
    public UInt32 Format;
    public UInt32 Displacement;
    public UInt32 Duplicate;
    public UInt32 Retry;
    public UInt32 EoS;
    public UInt32 Width;
}
