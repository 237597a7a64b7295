/*
 * Defines WCF data contracts for two operations: OTP generation and PC information. Each request
 * type carries an api string and a ParamMeta. Each response type derives from RetStatus and adds a
 * detail object holding the payload.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net.Security;
using System.IdentityModel.Selectors;
using System.ServiceModel.Security;
using Midetia.Banking.WrapperPr2;
using PinpadServices;

namespace PinpadServices
{
    #region GenOtp_C	

    [DataContract]
    public class ParamsGenOtp
    {
        [DataMember]
        public string api { get; set; }

        /// <summary>
        /// The initializer only runs when the object is built in code. DataContractSerializer does
        /// not run it during deserialization, so meta can be null if the request omits it.
        /// </summary>
        [DataMember]
        public ParamMeta meta = new ParamMeta();
    }


    [DataContract]
    public class talderex_Data
    {
        [DataMember]
        public string yonodata { get; set; }
    }


    [DataContract]
    public class RetInfoOtp : RetStatus
    {
        /// <summary>
        /// Created eagerly, so a handler can set detail.otpdata without allocating the object
        /// first.
        /// </summary>
        [DataMember]
        public RespInfoOtp detail = new RespInfoOtp();
    }

    [DataContract]
    public class RespInfoOtp
    {
        [DataMember]
        public string otpdata { get; set; }

    }
    #endregion

    #region GetPC_C
    [DataContract]
    public class ParamsGetPC
    {
        [DataMember]
        public string api { get; set; }

        [DataMember]
        public ParamMeta meta = new ParamMeta();

    }

    [DataContract]
    public class RetInfoPC : RetStatus
    {
        [DataMember]
        public RespInfoPCDetails detail = new RespInfoPCDetails();

    }
    /// <summary>
    /// Every value is a string, so the figures are sent as text rather than numbers.
    /// </summary>
    public class RespInfoPCDetails
    {
        [DataMember]
        public string osName { get; set; }

        [DataMember]
        public string osArchitecture { get; set; }

        [DataMember]
        public string osUpdate { get; set; }

        [DataMember]
        public string osLastBootUP { get; set; }

        [DataMember]
        public string osKey { get; set; }

        [DataMember]
        public string RAM { get; set; }

        [DataMember]
        public string processor { get; set; }

        [DataMember]
        public string HDD { get; set; }
    }
    #endregion
}
