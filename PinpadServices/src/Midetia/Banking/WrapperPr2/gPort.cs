/*
 * Process-wide static settings for a printer and scanner wrapper: two strings, bool flags named
 * for magnetic, MICR, scanner and ADF features, a scan-to-memory switch, and front and rear image
 * handles, each paired with an int length; being static, every caller shares one copy.
 */
namespace Midetia.Banking.WrapperPr2
{
    public class gPort
    {
        public static string Global;
        public static string PrType;
        public static bool HasMagneticH;
        public static bool HasMagneticV80;
        public static bool HasMagneticV160;
        public static bool HasMicr;

        public static bool HasScanner;
        public static bool HasADF;

        public static bool ScanToMem;

        public static nint pImageF;
        public static int llImageF;
        public static nint pImageR;
        public static int llImageR;
    }
}
