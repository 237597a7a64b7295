/*
 * Holds one static string shared by the whole process and five enums. Each enum numbers four
 * entries from 1 to 4, and only the third name differs between them.
 */
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using Midetia.Banking.WrapperPr2;
using Midetia.Banking.OLImageProc;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using PinpadServices;
using System.ServiceModel.Web;
using System.IO.Ports;
using Newtonsoft.Json;
using System.Management;

namespace PinpadServices
{
    #region Helper
    class LOG
    {
        public static string strVTNValue = "";
    }
    #endregion

    /// <summary>
    /// Numbering starts at 1, so default(desk2600) is 0 and matches no member.
    /// </summary>
    enum desk2600
    {
        pinpad = 1,
        Ingenico = 2,
        Desk2600 = 3,
        com = 4,
    }

    enum ict220
    {
        pinpad = 1,
        Ingenico = 2,
        ICT220 = 3,
        com = 4,
    }

    enum move2500
    {
        pinpad = 1,
        Ingenico = 2,
        Move2500 = 3,
        com = 4,
    }

    enum move2600
    {
        pinpad = 1,
        Ingenico = 2,
        Move2600 = 3,
        com = 4,
    }

    enum tvsprinter
    {
        printer = 1,
        TVS = 2,
        E_Passbook_Printer = 3,
        com11 = 4,
    }
}
