using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net.Security;
using System.IdentityModel.Selectors;
using System.ServiceModel.Security;
using Midetia.Banking.WrapperPr2;
using SP40Library;
using Newtonsoft.Json;

namespace PinpadServices
{
    /// <summary>
    /// Static scanner settings shared by the whole process.
    /// </summary>
    public class gScanProperty
    {
        public static short Format_Type;
        /// <summary>
        /// Before assignment this is 0, which matches no PR2_ScanDPI member. Scan_Mode, by
        /// contrast, defaults to SCAN_FRONT.
        /// </summary>
        public static PR2_ScanDPI DPI;
        public static PR2_ScanMode Scan_Mode;
        public static PR2_ImageBPP Scan_Img_Type;
        public static PR2_AcquisitionType Acquisition_Type;
    }
}
