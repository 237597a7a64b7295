/*
 * Implements the service's HTTP routes. Each route first parses its body with readRequest and
 * answers "Error:-304" when that gives null, then picks its device by the model name readPortName
 * returns. Routes answer either with a plain result string or with a JSON object whose status
 * block comes from statusOf, which turns a leading "Error:-NNN" into a failure with code NNN. The
 * GUID file is written by get_status and removed by del_GUID, so the next get_status after a
 * delete makes a new GUID.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using log4net;
using log4net.Appender;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PinpadServices.terminal_id;

namespace PinpadServices
{
    public partial class PinpadService : IPinpadService
    {
        #region "Service Routes"
        /// <summary>
        /// The file that keeps the paired device GUID and the day it was made.
        /// </summary>
        private const string GUID_FILE = @"C:\OBDAVIOKioskPinpad\config\GUID.txt";

        /// <summary>
        /// The pad models the service drives, by their device enum; slot 3 names the model.
        /// </summary>
        private static readonly Type[] pinpadModels = { typeof(pax), typeof(AF60S), typeof(sunyard), typeof(Vf520), typeof(Vf805), typeof(ict220), typeof(desk2600), typeof(move2500), typeof(move2600), typeof(Telium) };

        /// <summary>
        /// Builds RetInfo for either the printer or the configured pad. PinpadNotConnected ends in
        /// code 100, any other exception in 304, and otherwise the status follows the app id that
        /// was read.
        /// </summary>
        public string get_info(Stream parameters)
        {
            Logg.Info("get_info     :  INFO : Entered");
            JObject req = readRequest(parameters);
            if (req == null)
            {
                return "Error:-304";
            }
            RetInfo info = new RetInfo();
            try
            {
                // A missing "peri" key gives null, which is not "printer", so the request falls
                // through to the pad branch.
                if ((string)req["peri"] == "printer")
                {
                    TvsPassbook tvs = new TvsPassbook();
                    setPeripheral(info.detail.peri, typeof(tvsprinter), tvsprinter.com11.ToString());
                    info.detail.peri_app.id = tvs.TvsSNo();
                    info.detail.peri_app.ver = tvs.TvsFirmware();
                }
                else
                {
                    string device = null;
                    string port = readPortName(ref device);
                    if (String.IsNullOrEmpty(port) || String.IsNullOrEmpty(device))
                    {
                        throw new PinpadNotConnected();
                    }
                    // Finds the device enum whose member with value 3 is named like the configured
                    // model, ignoring case, so "pax" matches the enum whose value-3 name is PAX.
                    // No match yields null, and setPeripheral then fills only the port.
                    setPeripheral(info.detail.peri, pinpadModels.FirstOrDefault(m => String.Equals(Enum.GetName(m, 3), device, StringComparison.OrdinalIgnoreCase)), port);
                    if (device == "AF60S")
                    {
                        info.detail.peri_app.id = af_s.Getafserialno();
                        info.detail.peri_app.ver = af_s.Getafversion();
                    }
                    else if (device == "PAX")
                    {
                        // For PAX only the serial is read, so peri_app.ver keeps its default.
                        info.detail.peri_app.id = baseSystem.readSN();
                    }
                    else if (device == "SUNYARD")
                    {
                        // A 30-byte unmanaged buffer is handed to the native call; the finally
                        // frees it on every path, including when the read fails and the method
                        // throws.
                        IntPtr details = Marshal.AllocHGlobal(30);
                        try
                        {
                            if (Sunyard_getDetails(details) != 1)
                            {
                                throw new PinpadNotConnected();
                            }
                            // The details read "firmware|serial".
                            string[] fields = Marshal.PtrToStringAnsi(details).Split('|');
                            // A reply without a '|' leaves fields with one entry, so fields[1]
                            // throws and the request ends in code 304.
                            info.detail.peri_app.ver = fields[0];
                            info.detail.peri_app.id = fields[1];
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(details);
                        }
                    }
                }
                // Any id that does not start with "Error:-" counts as success, an empty one
                // included; the ?? "" keeps statusOf from getting null.
                info.error = statusOf(info.detail.peri_app.id ?? "");
            }
            catch (PinpadNotConnected e)
            {
                Logg.Info("get_info     exc  :  " + e.Message);
                info.error = statusOf("Error:-100");
            }
            catch (Exception e)
            {
                Logg.Info("get_info     exc  :  " + e.Message);
                info.error = statusOf("Error:-304");
            }
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// Loads a key into the configured pad. A missing port gives code 100, and a missing key is
        /// sent as an empty string rather than null.
        /// </summary>
        public string load_device_key(Stream parameters)
        {
            Logg.Info("load_device_key :  INFO : Entered");
            JObject req = readRequest(parameters);
            if (req == null)
            {
                return "Error:-304";
            }
            string index = (string)req["index"];
            string key = (string)req["key"] ?? "";
            string device = null;
            if (String.IsNullOrEmpty(readPortName(ref device)))
            {
                return "Error:-100";
            }
            if (device == "AF60S")
            {
                return af_s.af_load_key(index, key);
            }
            if (device == "PAX")
            {
                // config_Pax creates the ped manager that pax_load_key writes to, so it must run
                // first.
                config_Pax();
                return pax_load_key(index, key);
            }
            if (device == "SUNYARD")
            {
                return Func_loadkey(index, key);
            }
            // Serial pads take their keys with each card request.
            Logg.Info("load_device_key :  INFO : no key loading on " + device);
            return "0";
        }

        /// <summary>
        /// Stores the request's amount and passes the remaining fields to ChangePin.
        /// </summary>
        public string read_card_info(Stream parameters)
        {
            JObject req = readRequest(parameters);
            if (req == null)
            {
                return "Error:-304";
            }
            // amnt is static, so it outlives this instance and holds the latest request's amount
            // for the EMV kernel to read during ChangePin.
            amnt = (string)req["amt"];
            return ChangePin((string)req["hsmMode"], (string)req["PPK"], (string)req["DPK"], (string)req["flag"], amnt, (string)req["txnType"], (string)req["eMode"]);
        }

        public string print_txn_receipt(Stream parameters)
        {
            Logg.Info("print_txn_receipt :  INFO : Entered");
            JObject req = readRequest(parameters);
            // A missing body, a missing "receipt" key or a non-array value all give code 304; each
            // array element is taken as one string.
            JArray receipt = req == null ? null : req["receipt"] as JArray;
            if (receipt == null)
            {
                return "Error:-304";
            }
            return new TvsPassbook().PrintReceipt(receipt.Select(line => (string)line).ToArray());
        }

        public string update_peri_app(Stream parameters)
        {
            Logg.Info("update_peri_app :  INFO : Entered");
            JObject req = readRequest(parameters);
            if (req == null)
            {
                return "Error:-304";
            }
            return new usbcomm().update((string)req["devName"], (string)req["VersionNo"], (string)req["portNo"]);
        }

        public string get_status_emvtxn(Stream parameters)
        {
            Logg.Info("get_status_emvtxn :  INFO : Entered");
            JObject req = readRequest(parameters);
            if (req == null)
            {
                return "Error:-304";
            }
            string device = null;
            readPortName(ref device);
            // ARPC validation is done only by the AF60S; every other model, or none configured,
            // gets code 109.
            if (device != "AF60S")
            {
                return "Error:-109";
            }
            try
            {
                return af_s.arpc_validation((string)req["tagvalues"]);
            }
            catch (Exception e)
            {
                Logg.Info("get_status_emvtxn exc  :  " + e.Message);
                return "Error:-304";
            }
        }

        public string get_logs(Stream parameters)
        {
            if (readRequest(parameters) == null)
            {
                return "Error:-304";
            }
            try
            {
                // First throws when log4net has no FileAppender, which ends in code 304.
                // FileShare.ReadWrite lets the file be read while log4net still holds it open for
                // writing.
                FileAppender appender = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().First();
                using (var log = new FileStream(appender.File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(log))
                {
                    // The log can hold NULs of device buffers, which the XML reply cannot carry.
                    return reader.ReadToEnd().Replace("\0", "");
                }
            }
            catch (Exception e)
            {
                Logg.Info("get_logs     exc  :  " + e.Message);
                return "Error:-304";
            }
        }

        public string get_status(Stream parameters)
        {
            Logg.Info("get_status   :  INFO : Entered");
            if (readRequest(parameters) == null)
            {
                return "Error:-304";
            }
            g_status sts = new g_status();
            try
            {
                // The file holds "guid|time"; a file without a '|' makes kept[1] throw, and the
                // route answers with status 0.
                if (File.Exists(GUID_FILE))
                {
                    string[] kept = File.ReadAllText(GUID_FILE).Split('|');
                    GUID_buff = kept[0];
                    guid_filetime = kept[1];
                }
                else
                {
                    // 32 random bytes give a 64-character hex GUID, which is saved together with
                    // the current guid_filetime.
                    byte[] guid = new byte[32];
                    random.NextBytes(guid);
                    GUID_buff = new HexString(guid).ToString();
                    File.WriteAllText(GUID_FILE, GUID_buff + "|" + guid_filetime);
                }
                // Processor count and OS width, e.g. "4|x64".
                sts.data.proc_id = Environment.ProcessorCount + "|" + (Environment.Is64BitOperatingSystem ? "x64" : "x86");
                // Total size in bytes of the drive that holds the current directory.
                sts.data.hdd_id = new DriveInfo(Path.GetPathRoot(Environment.CurrentDirectory)).TotalSize.ToString();
                sts.data.machine_id = Environment.MachineName;
                sts.data.guid = GUID_buff;
                using (SHA256 sha = SHA256.Create())
                {
                    // The hash covers the three machine strings joined with no separator; SHA-256
                    // yields 32 bytes, the same length as a generated GUID.
                    byte[] machine = sha.ComputeHash(Encoding.UTF8.GetBytes(sts.data.proc_id + sts.data.hdd_id + sts.data.machine_id));
                    sts.data.unique_id = (new HexString(GUID_buff) ^ new HexString(machine)).ToString();
                }
                sts.status = "1";
                sts.error_data = statusOf("1");
            }
            catch (Exception e)
            {
                Logg.Info("get_status   exc  :  " + e.Message);
                sts.status = "0";
                sts.error_data = statusOf("Error:-304");
            }
            return JsonConvert.SerializeObject(sts);
        }

        public string capture(Stream parameters)
        {
            Logg.Info("capture      :  INFO : Entered");
            if (readRequest(parameters) == null)
            {
                return "Error:-304";
            }
            RetInfocapture info = new RetInfocapture();
            string result = new TvsPassbook().barCode();
            info.error = statusOf(result);
            // barCode's "1|data" form gives its data after the prefix; any other result leaves
            // data.result unset, yet statusOf still reports success unless the result starts with
            // "Error:-".
            if (result.StartsWith("1|"))
            {
                info.data.result = result.Substring(2);
            }
            return JsonConvert.SerializeObject(info);
        }

        public string render(Stream parameters)
        {
            Logg.Info("render       :  INFO : Entered");
            JObject req = readRequest(parameters);
            if (req == null)
            {
                return "Error:-304";
            }
            try
            {
                // A missing lastLineNo converts to 0, a non-numeric one throws and gives 304; a
                // missing page_to_be_printed is sent as "0".
                return new TvsPassbook().Print((string)req["Filename"], (string)req["key"], (string)req["Portno"], Convert.ToInt32((string)req["lastLineNo"]), (string)req["barcode"], (string)req["page_to_be_printed"] ?? "0");
            }
            catch (Exception e)
            {
                Logg.Info("render       exc  :  " + e.Message);
                return "Error:-304";
            }
        }

        public string control(Stream parameters)
        {
            Logg.Info("control      :  INFO : Entered");
            JObject req = readRequest(parameters);
            // A missing body or action, or any other action, gives code 304.
            string action = req == null ? null : (string)req["action"];
            if (action == "open")
            {
                return new TvsPassbook().PortOpen();
            }
            if (action == "eject")
            {
                return new TvsPassbook().PortEject();
            }
            return "Error:-304";
        }

        public string del_GUID(Stream parameters)
        {
            Logg.Info("del_GUID     :  INFO : Entered");
            if (readRequest(parameters) == null)
            {
                return "Error:-304";
            }
            // Answers "0" when there is no GUID file and "1" after deleting it.
            if (!File.Exists(GUID_FILE))
            {
                return "0";
            }
            File.Delete(GUID_FILE);
            return "1";
        }

        /// <summary>
        /// The request body as a JSON object; null when it is empty or not JSON.
        /// </summary>
        private static JObject readRequest(Stream parameters)
        {
            // Only JSON errors are caught here; an error while reading the stream propagates to
            // the route.
            try
            {
                return JObject.Parse(new StreamReader(parameters).ReadToEnd());
            }
            catch (JsonException e)
            {
                Logg.Info("readRequest  exc  :  " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Fills the four device slots from a device enum and the port.
        /// </summary>
        private static void setPeripheral(Peripherals peri, Type deviceEnum, string port)
        {
            // With no enum only the port is set, leaving type, vendor and model as they were.
            if (deviceEnum != null)
            {
                // The enum's members with values 1, 2 and 3 name the type, vendor and model.
                peri.type = Enum.GetName(deviceEnum, 1);
                peri.vendor = Enum.GetName(deviceEnum, 2);
                peri.model = Enum.GetName(deviceEnum, 3);
            }
            peri.port = port;
        }

        /// <summary>
        /// The status block of a reply: "Error:-NNN" gives sts 0 and code NNN, anything else success.
        /// </summary>
        private static error statusOf(string result)
        {
            // The comparison is ordinal, and Substring(7) takes what follows "Error:-":
            // "Error:-100" gives sc "100". A null result throws, so callers must pass a string.
            if (result.StartsWith("Error:-", StringComparison.Ordinal))
            {
                return new error { sts = "0", sc = result.Substring(7), sdesc = result };
            }
            return new error { sts = "1", sc = "000", sdesc = "SUCCESS" };
        }
        #endregion
    }
}
