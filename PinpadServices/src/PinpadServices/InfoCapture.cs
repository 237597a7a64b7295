using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace PinpadServices
{
    /// <summary>
    /// Each section is created when the object is constructed, so a new instance starts with no
    /// null section to check before filling or serializing it.
    /// </summary>
    [DataContract]
    public class RetInfocapture
    {
        [DataMember]
        public RespInfoCtl data = new RespInfoCtl();
        [DataMember]
        public AddInfo addnInfo = new AddInfo();
        [DataMember]
        public SvcApi api = new SvcApi();
        [DataMember]
        public Meta meta = new Meta();
        [DataMember]
        public error error = new error();

    }


public class AddInfo
    {
        [DataMember()]
        public string h_val { get; set; }
    }

    /// <summary>
    /// Values start at 1, so a default-initialized value of 0 matches no named member.
    /// </summary>
    enum dspread_mpos
    {
        pinpad = 1,
        Dspread = 2,
        QPOSMINI = 3,
        com = 4
    };
}
