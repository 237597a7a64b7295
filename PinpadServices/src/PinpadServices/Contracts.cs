using System;
using System.Runtime.Serialization;

namespace PinpadServices
{
    /// <summary>
    /// Base of the service replies: every reply carries its status block.
    /// </summary>
    [DataContract]
    public class RetStatus
    {
        [DataMember]
        public error error = new error();
    }

    /// <summary>
    /// The four slots that every device enum shares: device kind, vendor, model, port.
    /// </summary>
    [DataContract]
    public class Peripherals
    {
        [DataMember]
        public String type { get; set; }
        [DataMember]
        public String vendor { get; set; }
        [DataMember]
        public String model { get; set; }
        [DataMember]
        public String port { get; set; }
    }

    [DataContract]
    public class ParamMeta
    {
    }

    [DataContract]
    public class SvcApi
    {
    }

    [DataContract]
    public class Meta
    {
    }

    /// <summary>
    /// Kept for the fields that create it; all logging goes through the log4net Logg fields.
    /// </summary>
    public class Logger
    {
    }

    /// <summary>
    /// Kept for the field that creates it; the service encrypts nothing through it.
    /// </summary>
    public class AesEncDec
    {
    }
}
