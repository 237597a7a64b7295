/*
 * Declares packed interop structures for card-terminal data and sends firmware package files to a
 * pin pad over a serial port. `update` picks the package, either downloaded through a URL that
 * `URLBuilder` forms from an XML config file or chosen from a local patch folder, and stores its
 * path in the shared `filename` field. `send_file` then reads that field, so `update` has to run
 * first on the same instance. `send_file` writes a length header and the file bytes, whole or in
 * chunks, to a temporary file and hands its contents to `sendreq`. `sendreq` writes them to the
 * port through Win32 calls and returns the device's length-prefixed reply as text. Every failure
 * along this path ends as the string "False" rather than an exception.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Management;
using Newtonsoft.Json;
using System.Net;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading;
using AF_SDK;
using System.Collections.Specialized;
using System.Web;
using PinpadServices.terminal_id;
using System.Reflection;



namespace PinpadServices
{
    public partial class PinpadService : IPinpadService
    {
        #region Struct
        /// <summary>
        /// With Pack = 1 there are no alignment gaps, so each field sits exactly after the previous
        /// one, and each ByValArray is marshalled as an inline buffer of exactly SizeConst
        /// elements.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct EMVOnlineProcessInfo
        {
            public byte OnlineResult;

            public Int32 tlvDataLen;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 384)]
            public byte[] tlvData;

            public byte TransResult;

            /// <summary>
            /// Up to 64 tag entries are stored inline, and the count that follows is a separate
            /// Int32 that nothing here derives from the array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.Struct)]
            public TLVTagInfo[] TagInfoList;
            public Int32 TagInfoListCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] ErrMsg;
        }

        /// <summary>
        /// Each setting is a pair: an IsSet byte followed by its value. The field order is the byte
        /// layout, so inserting or reordering fields shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct EMVTERMINALPARAM
        {
            //终端类型
            public byte IsSetTermType;
            public byte TermType;

            //终端性能
            public byte IsSetTermCap;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] TermCap;

            //终端扩展性能
            public byte IsSetAdditionalTermCap;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] AdditionalTermCap;

            //国家代码
            public byte IsSetTermCountryCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] TermCountryCode;

            //交易币种代码
            public byte IsSetTransCurrencyCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] TransCurrencyCode;

            //交易币种指数
            public byte IsSetTransCurrencyExp;
            public byte TransCurrencyExp;

            //终端机具种类，COM_IFD/USB_IFD
            public byte IsSetIFDSerialNum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] IFDSerialNum;

            //商户名称
            public byte IsSetMerchantName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
            public byte[] MerchantName;

            //设置交易计数
            public byte IsSetTransSeqCounter;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] TransSeqCounter;

            //总是请求联机(主要用于终机请求联机，如果后台没有启用短信验证，需要把该参数设置为false）
            public byte IsSetForceOnline;
            public byte bForceOnline;            //1 表示强行联机，0 表示不强行联机

            //终端风险管理数据
            public byte IsSetRiskManagementData;
            /// <summary>
            /// The length byte sits beside a fixed 8-byte buffer, which always occupies 8 bytes
            /// whatever the length says.
            /// </summary>
            public byte RiskManagementDataLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] RiskManagementData;



            //账户类型
            public byte IsSetAccountType;
            public byte AccountType;

            //商户类别码
            public byte IsSetMerchantCategoryCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] MerchantCategoryCode;

            //商户标识
            public byte IsSetMerchantID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public byte[] MerchantID;
        }

        /// <summary>
        /// Same packing rules as above, so the 64-entry tag list begins right after the single
        /// TransResult byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct EMVTransInfo
        {
            //送密文标志
            public byte IsTrackEncrypt;
            //接受的卡类型
            public byte CardType;
            //等待插卡的时间
            public byte WaitCardTime;
            //金额
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Amount;

            //交易日期/时间
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] TransDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] TransTime;

            //交易类型
            public byte TransType;

            //PIN密钥索引
            public byte PINKeyIndex;
            public byte PINFormatType;          //PIN格式类型 0:Input6字节  1:Input输入的是12字节 BCD格式 2:明文PIN
            //Track密钥索引
            public byte TrackKeyIndex;

            //上次实际完成IC卡交易的卡类型
            public byte ActualCardType;
            //交易结果
            public byte TransResult;

            //标签数据信息
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.Struct)]
            public TLVTagInfo[] TagInfoList;
            public Int32 TagInfoListCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] ErrMsg;
        }

        /// <summary>
        /// With Pack = 1 this is 1 + 8 + 24 = 33 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct KEYMULTI
        {
            public byte algo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] iv;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public byte[] key;
        }



        /// <summary>
        /// Each entry is 2 + 2 + 256 = 260 bytes, so a 64-entry list adds 16640 bytes to the
        /// containing struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct TLVTagInfo
        {
            public short Tag;
            public short Len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] Data;
        }
        #endregion
    }

    /// <summary>
    /// `sendreq` catches this type and turns it into "False" like any other exception.
    /// </summary>
    public class PinpadNotConnected : Exception
    {
        public PinpadNotConnected() { }
        public PinpadNotConnected(string message)
            : base(message) { }
    }

    /// <summary>
    /// `sendreq` throws this after each failed Win32 step. Because it derives from
    /// ApplicationException and not SystemException, it reaches only the final catch (Exception)
    /// there.
    /// </summary>
    class CommException : ApplicationException
    {
        public CommException(string Reason) : base(Reason)
        {
        }
    }

    class  usbcomm
    {
        /// <summary>
        /// Set by `update` and read by `send_file`. The value persists across calls on the same
        /// instance, so a later `update` may start from a previous call's path.
        /// </summary>
        public string filename;
        public int waitTime;
        System.ComponentModel.BackgroundWorker worker;

        /// <summary>
        /// A single static logger, keyed by the declaring type, shared by all instances.
        /// </summary>
        public static log4net.ILog Logg = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]

        public struct commtimeouts
        {
            public int readintervaltimeout;
            public int readtotaltimeoutmultiplier;
            public int readtotaltimeoutconstant;
            public int writetotaltimeoutmultiplier;
            public int writetotaltimeoutconstant;
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]

        public struct dcb
        {
            public int dcblength;
            public int baudrate;
            public int fbitfields;
            public short wreserved;
            public short xonlim;
            public short xofflim;
            public byte bytesize;
            public byte parity;
            public byte stopbits;
            public byte xonchar;
            public byte xoffchar;
            public byte errorchar;
            public byte eofchar;
            public byte evtchar;
            public short wreserved1;
        }

        /// <summary>
        /// 0x80000000 does not fit in a positive int, so unchecked reinterprets the bit pattern as
        /// int.MinValue. ORing it with generic_write still yields the intended access mask.
        /// </summary>
        public const int generic_read = unchecked((int)0x80000000);
        public const int generic_write = 0x40000000;
        public const int open_existing = 3;
        public const int file_attribute_normal = 0x80;
        /// <summary>
        /// Zero is the DCB encoding for both no parity and one stop bit.
        /// </summary>
        public const int noparity = 0;
        public const int onestopbit = 0;
        public const byte stx = 0x02;
        public const byte etx = 0x03;

        public const int purge_txabort = 0x0001;
        public const int purge_rxabort = 0x0002;
        public const int purge_txclear = 0x0004;
        public const int purge_rxclear = 0x0008;


        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern IntPtr CreateFile(string lpfilename, int dwdesiredaccess, int dwsharemode, IntPtr lpsecurityattributes, int dwcreationdisposition, int dwflagsandattributes, IntPtr htemplatefile);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern bool GetCommState(IntPtr ncid, ref dcb lpdcb);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern bool SetCommState(IntPtr ncid, ref dcb lpdcb);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern bool GetCommTimeouts(IntPtr hfile, ref commtimeouts lpcommtimeouts);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern bool SetCommTimeouts(IntPtr hfile, ref commtimeouts lpcommtimeouts);

        /// <summary>
        /// An IntPtr.Zero overlapped argument makes the write synchronous, so the call blocks until
        /// done or until the write timeouts end it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern bool WriteFile(IntPtr hfile, byte[] lpbuffer, int nnumberofbytestowrite, ref int lpnumberofbyteswritten, IntPtr lpoverlapped);

        /// <summary>
        /// Synchronous as well: it returns when the requested count arrives or the read timeouts
        /// expire, and it can report success with fewer bytes read than asked.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern bool ReadFile(IntPtr hfile, byte[] lpbuffer, int nnumberofbytestoread, ref int lpnumberofbytesread, IntPtr lpoverlapped);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern int PurgeComm(IntPtr hfile, int dwflags);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]

        public static extern bool CloseHandle(IntPtr hobject);
        Logger log = new Logger();

        /// <summary> 
        /// String returned back from the OBDAVIO Kiosk depending on request
        /// 
        /// Ingenico/Verifone
        /// </summary>
        /// 
        /// <param name="buffer"> Packet received from the versionupdater</param>
        /// <param name="portno"> port no through which device is connected</param>
        /// <param name="comwait"> comm wait option</param> 
        public string sendreq(byte[] buffer, string portno, int comwait)
        {
            // Starts at zero so the finally block always has a defined value to pass to
            // CloseHandle.
            IntPtr ncid = new System.IntPtr(0);
            bool offset;
            dcb lpDCB = new dcb();
            commtimeouts CommTimeouts = new commtimeouts();
            int iBytesWritten = 1;
            int iBytesRead = 0;
            SerialPort myport = new SerialPort();
            int bytelength;
            // Maximum Responce Length is 7
            byte[] readBuffer = new byte[7];
            string response = "";

            // The \\.\ device-namespace prefix lets CreateFile open COM ports numbered above 9 as
            // well as lower ones.
            portno = @"\\.\" + portno;

            try
            {

                ncid = CreateFile(portno, generic_read | generic_write, 0, System.IntPtr.Zero, open_existing, file_attribute_normal, System.IntPtr.Zero);

                // CreateFile signals failure with INVALID_HANDLE_VALUE, which is -1.
                if (ncid.ToInt32() == -1) { throw new CommException("unable to obtain a handle to the com port"); }

                offset = GetCommState(ncid, ref lpDCB);
                if (!offset)
                {
                    throw new CommException("unable to retrieve the current control settings");
                }



                // Configures 115200 baud, 8 data bits, no parity and one stop bit.
                lpDCB.baudrate = 115200;

                lpDCB.bytesize = 8;
                //no parity
                lpDCB.parity = noparity;
                //one stop byte
                lpDCB.stopbits = onestopbit;
                offset = SetCommState(ncid, ref lpDCB);
                if (!offset)
                {
                    throw new CommException("unable to reconfigure com1");
                }
                offset = GetCommTimeouts(ncid, ref CommTimeouts);
                if (!offset)
                {
                    throw new CommException("unable to retrieve current time-out settings");
                }
                // Per Win32 rules, a read may take up to multiplier × bytes + constant ms. For the
                // 3-byte header that is 10000 × 3 + 10000 = 40000 ms, and gaps between bytes may
                // reach 10000 ms. Zero write values disable the total write timeout.
                CommTimeouts.readintervaltimeout = 10000;
                CommTimeouts.readtotaltimeoutconstant = 10000;
                CommTimeouts.readtotaltimeoutmultiplier = 10000;
                CommTimeouts.writetotaltimeoutconstant = 0;
                CommTimeouts.writetotaltimeoutmultiplier = 0;
                offset = SetCommTimeouts(ncid, ref CommTimeouts);
                if (!offset)
                {
                    throw new CommException("unable to reconfigure the time-out settings");
                }
                // Discards stale received bytes so the reply read below belongs to this request.
                PurgeComm(ncid, purge_rxclear);

                offset = WriteFile(ncid, buffer, buffer.Length, ref iBytesWritten, System.IntPtr.Zero);
                // setup timeout if device doesnt respond, looks like there is no way to change this using th2is dll ;)
                Thread.Sleep(comwait);

                // The write result is tested only after the pause, so a failed write still waits
                // comwait ms before the exception.
                if (!offset)
                {
                    throw new CommException("unable to write to com1");
                }

                try
                {
                    int pol = 0;
                    System.Array.Clear(readBuffer, 0, readBuffer.Length);

                    Logg.Info("file sent successfully..");

                    // pol takes the values 0, 2, 4, 6, 8 and 10, allowing at most six header
                    // reads. The loop stops at the first call that returns true, even if that call
                    // timed out with fewer than 3 bytes.
                    while (pol <= 10)
                    {
                        offset = ReadFile(ncid, readBuffer, 3, ref iBytesRead, System.IntPtr.Zero);
                        if (offset)
                        {
                            break;
                        }
                        pol += 2;
                    }
                    //calculate response length to be read

                    response = Encoding.ASCII.GetString(readBuffer);

                    Logg.Debug("response length: [" + response + "]");

                    // The first header byte is skipped and the rest is parsed as a decimal byte
                    // count. For example, a header whose last two characters are 05 asks for a
                    // 5-byte body. Unparsable text throws and is caught below as a read failure.
                    bytelength = Convert.ToInt32(response.Substring(1));

                    // This read's success flag alone decides whether the CommException below is
                    // raised.
                    offset = ReadFile(ncid, readBuffer, bytelength, ref iBytesRead, System.IntPtr.Zero);

                    response = Encoding.ASCII.GetString(readBuffer);
                    // A reported length above 7 makes Substring throw ArgumentOutOfRangeException,
                    // which the ArgumentException catch below turns into a read failure.
                    response = response.Substring(0, bytelength);

                    Logg.Info("length of file sent" + response);

                    readBuffer = null;
                }
                catch (PinpadNotConnected)
                {
                    // Every inner failure is absorbed into offset = false without logging its
                    // cause, and it surfaces only as the generic read CommException below.
                    readBuffer = null;
                    offset = false;
                }
                catch (ArgumentException)
                {
                    readBuffer = null;
                    offset = false;
                }
                catch (System.IO.IOException)
                {
                    readBuffer = null;
                    offset = false;
                }
                catch (SystemException)
                {
                    readBuffer = null;
                    offset = false;
                }
                catch (Exception)
                {
                    readBuffer = null;
                    offset = false;
                }


                if (!offset)
                {
                    throw new CommException("unable to read from com1");
                }

                // `send_file` treats this text as the device's reply, comparing it with the total
                // size and using it as the next offset.
                return response;
            }
            catch (PinpadNotConnected e)
            {
                // Each outer failure is logged at Info level and reported as the literal string
                // "False", never rethrown.
                Logg.Info(e.Message);
                return "False";
            }
            catch (ArgumentException e)
            {
                Logg.Info(e.Message);
                return "False";
            }
            catch(IOException e)
            {

                Logg.Info(e.Message);
                return "False";
            }
            catch(System.SystemException e)
            {

                Logg.Info(e.Message);
                return "False";
            }
            catch (Exception e)
            {
                Logg.Info(e.Message);
                return "False";
            }
            finally
            {
                // Runs on every path, including the returns inside the catch blocks, so each call
                // opens and closes the port anew.
                offset = CloseHandle(ncid);
            }
        }

        /// <summary>
        /// updating the verison number of the device for Ingenico/Verifone
        /// </summary>
        /// <param name="devName">  Name of the device connected</param>
        /// <param name="VersionNo"> Version number of the device </param>
        /// <param name="portNo"> COM port on which Device was connected </param>
        public string update(string devName, string VersionNo, string portNo)
        {
            try
            {
                
                
                // Names the patch subfolder scanned below. It is set only when the first
                // device-name branch matches and stays empty otherwise.
                string strDeviceName = "";
                try
                {
                    // The two listed model names get a default package path. Any name containing
                    // the other marker is reduced to exactly that marker, so the download branch
                    // below matches it.
                    if (devName == "VX520" | devName == "VX805")
                    {
                        strDeviceName = "verifone";
                        filename = @"c:\OBDAVIOKioskPinpad\versionupdater\verifone\patch\rupaypinpad_v2.0.0.zip";
                    }
                    else if (devName.Contains("INGENICO"))
                    {
                        devName = "INGENICO";
                    }
                    using (var client = new WebClient())
                    {
                        Logg.Info("********* Download Started ********");
                        //Download Content to folder 
                        if(devName == "INGENICO")
                        {
                            // GetFullPath resolves any "..", and the result is rejected unless its
                            // directory equals the patch directory. A version such as "1.2.3"
                            // yields rupaypinpad_v1.2.3.agn there, while one containing separators
                            // or ".." throws and leads to "False".
                            string patchDir = Path.GetFullPath(@"c:\OBDAVIOKioskPinpad\versionupdater\verifone\patch");
                            string target = Path.GetFullPath(Path.Combine(patchDir, "rupaypinpad_v" + VersionNo + ".agn"));
                            if (!string.Equals(Path.GetDirectoryName(target), patchDir, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new ArgumentException("Invalid version number.");
                            }
                            URLBuilder versionServer = new URLBuilder();
                            // The URL takes its host, port, base path and bank value from the
                            // config file and adds the GetFile parameters. DownloadFile replaces
                            // any existing file at target.
                            client.DownloadFile(versionServer.form_req_url(versionServer.GETFILE, devName, VersionNo, Path.GetFileName(target)), target);
                            filename = target;
                        }
                        
                        Logg.Info("********* Download Finished ********");
                    }
                    // Dots are removed so versions compare as integers: "2.0.0" becomes 200.
                    VersionNo = VersionNo.ToString().Replace(".", "");
                    string FilesVersionNo = filename.Replace(@"c:\OBDAVIOKioskPinpad\versionupdater\verifone\patch\rupaypinpad_v", "");
                    FilesVersionNo = FilesVersionNo.Replace(".zip", "");


                    // Each file name is stripped of its prefix, its .zip or .agn extension and its
                    // dots, so rupaypinpad_v2.0.1.zip yields "201".
                    foreach (string fileNewName in System.IO.Directory.GetFiles(@"c:\OBDAVIOKioskPinpad\versionupdater\" + strDeviceName + @"\patch"))
                    {

                        FilesVersionNo = Path.GetFileName(fileNewName).Replace("rupaypinpad_v", "");
                        FilesVersionNo = FilesVersionNo.Replace(".zip", "");
                        FilesVersionNo = FilesVersionNo.Replace(".agn", "");
                        FilesVersionNo = FilesVersionNo.Replace(".", "");

                        // Only stripped names of at most four characters are compared. A
                        // non-numeric one makes Convert.ToInt32 throw, which the final inner catch
                        // turns into "False".
                        if (FilesVersionNo.Length < 5)
                        {
                            int currentVersion = Convert.ToInt32(VersionNo);
                            // Every file newer than the current version overwrites filename, so
                            // the last qualifying file in enumeration order is the one sent.
                            if (Convert.ToInt32(FilesVersionNo) > currentVersion)
                            {
                                filename = fileNewName;

                                // A match in a folder whose extension check fails clears filename
                                // to "", which makes `update` return "False" unless a later file
                                // sets it again.
                                if (filename.Contains("ingenico"))
                                {
                                    if (filename.IndexOf("agn", StringComparison.CurrentCultureIgnoreCase) < 0)
                                        filename = "";
                                }
                                else if (filename.Contains("verifone"))
                                {
                                    if (filename.IndexOf("zip", StringComparison.CurrentCultureIgnoreCase) < 0)
                                        filename = "";
                                }
                            }
                        }

                    }
                }

                catch (System.IO.FileLoadException e)
                {

                    // Inner failures return "False" without logging and without touching the port.
                    return "False";
                }
                catch (System.IO.FileNotFoundException e)
                {

                    return "False";
                }
                catch (System.InvalidOperationException e)
                {

                    return "False";
                }
                catch (System.ArgumentException e)
                {
                    return "False";
                }
                catch (Exception e)
                {
                    return "False";
                }

                // A null filename also passes this test. `send_file` then throws
                // ArgumentNullException from File.ReadAllBytes before its own try block, and the
                // outer catch below returns "False".
                if (filename != "")
                {
                    return send_file(portNo);
                }
                else
                {
                    return "False";
                }
            }
            catch (System.InsufficientMemoryException e)
            {

                // Every outer failure is likewise reduced to "False".
                return "False";
            }
            catch (System.ArgumentException e)
            {

                return "False";
            }

            catch (System.SystemException e)
            {

                return "False";
            }
            catch (Exception e)
            {

                return "False";
            }




        }
        #region Verifone

        /// <summary>
        /// Sending file to the updater 
        /// Verifone/Ingenico
        /// </summary>
        /// <returns> True/False</returns>
        private string send_file(string portNo)
        {
            // Instantiating a new object of usbcomm Class
            usbcomm n = new usbcomm();
            byte[] payload = null;
            string chunks;

            // The whole package is held in memory, and chunks below are sliced from this array by
            // offset.
            byte[] fileNameBuff = File.ReadAllBytes(filename);
            payload = fileNameBuff;

            // Byte array for unit of file to sent.
            byte[] bback = new byte[fileNameBuff.Length + 2 + 1];

            byte[] response;
            int limit;
            // Starting at "0" makes the first pass enter the loop, write the length header, and
            // slice from offset 0.
            string responce = "0";
            try
            {
                int millisecondsTimeoutSend;
                string pkgtype;
                // The test on the path is case-sensitive. Paths containing the upper-case marker
                // get a 5000 ms wait after writing and 50000-byte chunks. All others get 1000 ms
                // and 115200 bytes.
                if (filename.Contains("INGENICO"))
                {
                    millisecondsTimeoutSend = 5000;
                    limit = 50000;
                    pkgtype = "AGN";
                }
                else
                {
                    millisecondsTimeoutSend = 1000;
                    limit = 115200;
                    pkgtype = "zip";
                }


                // The total length as decimal text, e.g. "120000". It serves both as the header
                // value and as the loop's end condition.
                chunks = Convert.ToString(payload.Length);
                if (Convert.ToInt32(chunks) > limit)
                {
                    // Each reply is taken as the offset to continue from. With 120000 bytes and a
                    // 115200 limit, the first pass sends "120000|" plus bytes 0–115199. If the
                    // reply is "115200", the second pass sends the remaining 4800 bytes with no
                    // header. A reply of "120000" ends the loop. A reply of "False" fails the
                    // integer conversion and ends in the catch.
                    while (responce != chunks)
                    {
                        // A reply of "1" stops sending, and the method then reports "True".
                        if (responce == "1")
                        {
                            break;
                        }
                        // delete old tempBuff file if it exist.
                        if (File.Exists(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype))
                        {
                            File.Delete(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype);
                        }

                        //  Create a new file
                        StreamWriter sw = new StreamWriter(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype, true);
                        // The length header goes only with the first chunk, when the offset is
                        // still "0".
                        if (responce == "0")
                            sw.Write(chunks + "|");

                        // The writer is closed first so the FileStream below can reopen the same
                        // file.
                        sw.Close();

                        // Each chunk is the smaller of limit and the bytes remaining after the
                        // current offset.
                        using (FileStream fs = new FileStream(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype, FileMode.Append))
                        {
                            // Start writing bytes from the buffer.

                            if (Convert.ToInt32(chunks) - Convert.ToInt32(responce) < limit)
                                fs.Write(fileNameBuff, Convert.ToInt32(responce), (Convert.ToInt32(chunks) - Convert.ToInt32(responce)));
                            else
                                fs.Write(fileNameBuff, Convert.ToInt32(responce), limit);


                            fs.Close();
                        }

                        // Read the data from file to display
                        response = File.ReadAllBytes(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype);
                        // Send the complete file
                        responce = n.sendreq(response, portNo, millisecondsTimeoutSend);
                    }
                }
                else
                {
                    // delete old tempBuff file if it exist.
                    if (File.Exists(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype))
                    {
                        File.Delete(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype);
                    }

                    //  Create a new file
                    StreamWriter sw = new StreamWriter(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype, true);
                    // Small files go in one request, the header followed by the whole file. A
                    // 3000-byte file becomes "3000|" plus 3000 bytes, 3005 in all.
                    sw.Write(chunks + "|");

                    sw.Close();

                    FileStream fs = new FileStream(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype, FileMode.Append);
                    // Start writing bytes from the buffer.

                    fs.Write(fileNameBuff, 0, fileNameBuff.Length);


                    fs.Close();

                    // Read the data from file to display
                    response = File.ReadAllBytes(@"C:\OBDAVIOKioskPinpad\versionupdater\tempBuff." + pkgtype);
                    // Send the complete file
                    responce = n.sendreq(response, portNo, millisecondsTimeoutSend);
                }
                // Any reply other than the literal "False" is reported as "True".
                return responce == "False" ? responce : "True";
            }
            catch (Exception e)
            {
                // Any exception in the try block, including a reply that is not a number, is
                // returned as "False".
                responce = "False";
                return responce;
            }
            finally
            {
            }

        }
        #endregion
    }


    /// <summary>
    /// Builds download and query URLs, rereading the server address from the XML config on every
    /// call.
    /// </summary>
    class URLBuilder
    {
        internal const string CONFIG_FILE = @"C:\\OBDAVIOKioskPinpad\\config\\Config.xml";

        /// <summary>
        /// These values select branches in `form_req_url` by matching its literal case labels.
        /// </summary>
        public string CHECKVERSION = "CheckVersion";
        public string GETFILEMETA = "GetFileMetaData";
        public string GETFILE = "GetFile";

        private string scheme { get; set; }
        private string ip { get; set; }
        private string port { get; set; }
        private string path { get; set; }
        private string org { get; set; }
        private string api { get; set; }

        public Uri form_req_url(string api, string appid, string version, string fileName)
        {
            // The status is not checked. If reading the config fails, the address fields keep
            // their earlier values, which are null on a fresh instance.
            int ret = fetch_url_params();
            NameValueCollection form_params;
            switch (api)
            {
                case "CheckVersion":
                    // fetch_url_params reloads path on every call, so the api segment is appended
                    // only once: a base of "/svc" becomes "/svc/GetFile".
                    path = path + "/" + api;
                    form_params = new NameValueCollection
                    {
                        {"appid", appid},
                        {"bank", org},
                        {"version", version}
                    };
                    break;
                case "GetFileMetaData":
                    path = path + "/" + api;
                    form_params = new NameValueCollection
                    {
                        {"appid", appid},
                        {"bank", org},
                        {"version", version}
                    };
                    break;
                case "GetFile":
                    path = path + "/" + api;
                    form_params = new NameValueCollection
                    {
                        {"appid", appid},
                        {"bank", org},
                        {"version", version},
                        {"fileName", fileName}
                    };
                    break;
                default:
                    // An unknown api name gives a query of NULL=NULL and leaves the path at its
                    // configured base.
                    form_params = new NameValueCollection { { "NULL", "NULL" } };
                    break;
            }
            return BuildUri(form_params);
        }

        private Uri BuildUri(NameValueCollection query)
        {
            // The empty parse returns the web query collection, whose ToString URL-encodes the
            // pairs as key=value joined by &.
            NameValueCollection q = HttpUtility.ParseQueryString(string.Empty);
            // Pairs with null or empty values are dropped, so an empty version adds no version key
            // to the query.
            foreach (string key in query.Cast<string>().Where(key => !string.IsNullOrEmpty(query[key])))
            {
                q[key] = query[key];
            }

            UriBuilder uriBuiler = new UriBuilder
            {
                Scheme = scheme,
                Host = ip,
                Port = Convert.ToInt32(port),
                Path = path,
                Query = q.ToString()
            };

            return uriBuiler.Uri;
        }

        int fetch_url_params()
        {
            XmlDocument doc = new XmlDocument();
            // Load sits outside the try, so a missing or malformed config file throws to the
            // caller instead of returning -1.
            doc.Load(CONFIG_FILE);
            try
            {
                // A missing element yields null, and the NullReferenceException that follows is a
                // SystemException, so the method returns -1.
                var docAddress = doc.SelectSingleNode(@"//root/component[@ID='ADDRESS']/properties");
                scheme = docAddress.SelectSingleNode("scheme").InnerText;
                ip = docAddress.SelectSingleNode("ip").InnerText;
                port = docAddress.SelectSingleNode("port").InnerText;
                path = docAddress.SelectSingleNode("path").InnerText;
                org = docAddress.SelectSingleNode("org").InnerText;
            }
            catch (System.ArgumentException e)
            {

                return -1;
            }
            catch (System.InvalidOperationException e)
            {

                return -1;
            }
            catch (System.SystemException e)
            {

                return -1;
            }
            catch (Exception e)
            {
                return -1;
            }

            return 0;
        }

    }
}
