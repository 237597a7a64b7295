/*
 * Declares serializable data contracts for pinpad operations: the inputs (card read results, old
 * and new PIN values, entry mode) and the response envelopes for pinpad, mobile-authentication and
 * pincaptcha calls. Each response class derives from RetStatus and adds one or two nested detail
 * objects. Those nested objects are created inline, so a newly built response can be filled in
 * without null checks. Every member is a string or a nested contract, so the serialized shape
 * follows the class nesting directly.
 */
using System;
using AF_SDK;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Json;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using log4net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Management;

namespace PinpadServices {
	#region PinPad Specific Operations Supported
	/// <summary>
	/// Every card field is held as a string, so values pass through serialization exactly as set,
	/// with no parsing or number formatting.
	/// </summary>
	[DataContract]
	public class CardData
	{
        [DataMember]
        public String tlvdata { get; set; }
        [DataMember]
        public String expdt { get; set; }
        [DataMember]
        public String iccdata { get; set; }
        [DataMember]
        public String cardno { get; set; }
        [DataMember]
        public String name { get; set; }
        [DataMember]
        public String t2data { get; set; }
        [DataMember]
        public String pseqno { get; set; }
	}

	[DataContract]
    public class PinData
    {
        [DataMember]
        public String npin { get; set; }
        [DataMember]
        public String opin { get; set; }
    }

	[DataContract]
    public class CardCondn
    {
        [DataMember]
        public String emode { get; set; }
    }
	#endregion
	#region Middleware Response for pinpad operations
	[DataContract]
	public class RetInfo:RetStatus
	{
		/// <summary>
		/// The initializer only runs on normal construction. DataContractSerializer skips
		/// constructors when deserializing, so if that serializer reads this type back, a detail
		/// missing from the input stays null.
		/// </summary>
		[DataMember]
		public RespInfo detail= new RespInfo();
	}

	[DataContract]
	public class RespInfo
	{
		[DataMember]
		public Peripherals peri = new Peripherals();
		[DataMember]
		public PeriApp peri_app = new PeriApp();
		[DataMember]
		public PeriStatus peri_sts = new PeriStatus();
	}

	/// <summary>
	/// Both nested objects exist from construction, so even an unused one appears in the output as
	/// an object rather than as null.
	/// </summary>
	[DataContract]
	public class g_status
	{
		[DataMember]
		public String status { get; set; }
		[DataMember]
		public terminalInfo data= new terminalInfo();
		[DataMember]
		public error error_data= new error();
	}
	
	[DataContract]
	public class terminalInfo
	{
		[DataMember]
		public String proc_id { get; set; }
		[DataMember]
		public String hdd_id { get; set; }
		[DataMember]
		public String machine_id { get; set; }
		[DataMember]
		public String guid { get; set; }
		[DataMember]
		public String unique_id { get; set; }
	}
	
	[DataContract]
	public class error
	{
		[DataMember]
		public String sts { get; set; }
		[DataMember]
		public String sc { get; set; }
		[DataMember]
		public String sdesc { get; set; }
	}
	
	[DataContract]
	public class PeriApp
	{
		[DataMember]
		public String id { get; set; }
		[DataMember]
		public String name { get; set; }
		[DataMember]
		public String ver { get; set; }
	}
	
	[DataContract]
	public class PeriStatus
	{
		[DataMember]
		public String secsts { get; set; }
	}
	#endregion
	#region Verified Mobile Authentication Service
	[DataContract]
	public class RetAuthStatus : RetStatus
    {
        [DataMember]
        public VerifyAuth detail = new VerifyAuth();
    }

    /// <summary>
    /// The authentication outcome travels as a string, not a boolean, so any value the caller sets
    /// is passed on unchanged.
    /// </summary>
    [DataContract]
    public class VerifyAuth
    {
        [DataMember]
        public String auth { get; set; }
	}
	#endregion
	#region Pincaptcha Rest Services
	[DataContract]
    public class Retinfocap : RetStatus
    {
        [DataMember]
        public RespInfoCtl data = new RespInfoCtl();
        [DataMember]
        public AddnInfo addnInfo = new AddnInfo();
    }

    public class RespInfoCtl
    {
        [DataMember]
        public String result { get; set; }
    }

    [DataContract]
    public class AddnInfo
    {
        [DataMember]
        public String h_val { get; set; }
	}
	#endregion
}
