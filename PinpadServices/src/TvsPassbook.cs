using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using SP40Library;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using static SP40Library.SP40LibWrapper;

/// <summary>
/// Holds no instance state; each method works only through its arguments, the static logger, the
/// printer library and fixed file paths.
/// </summary>
internal class TvsPassbook
{
    /// <summary>
    /// Logger keyed to this class's type, shared by all instances and by the static helpers.
    /// </summary>
    public static ILog Logg = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Reads the firmware version into an 80-byte buffer cleared to zeros, keeps only the bytes
    /// before the first zero through getLength, and decodes them as ASCII. The library's return
    /// code is only logged, so a failed call still returns whatever text the buffer holds, or ""
    /// when the first byte is zero.
    /// </summary>
    public string TvsFirmware()
    {
        uint res = 0;
        string firmver = "";
        // The value the library writes back to outlen is not used; the text length comes from the
        // first zero byte instead.
        int outlen = 10;
        byte[] stsinfo = new byte[80];
        Array.Clear(stsinfo, 0, stsinfo.Length);
        res = SP40LibWrapper.PrtGetFwVersion(stsinfo, ref outlen);
        if (getLength(stsinfo) > 0)
        {
            firmver = System.Text.Encoding.ASCII.GetString(stsinfo, 0, getLength(stsinfo));
        }
        Logg.Info("Tvs Printer Firmware version: " + firmver);
        Logg.Info("Tvs Printer Firmware version Return value: " + res);
        return firmver;
    }

    /// <summary>
    /// Same steps as TvsFirmware, but with PrtGetId and an unsigned length, returning the decoded
    /// identity text or "".
    /// </summary>
    public string TvsSNo()
    {
        uint res = 0;
        string serno = "";
        uint outlen = 10;
        byte[] stsinfo = new byte[80];
        Array.Clear(stsinfo, 0, stsinfo.Length);
        res = SP40LibWrapper.PrtGetId(stsinfo, ref outlen);
        if (getLength(stsinfo) > 0)
        {
            serno = System.Text.Encoding.ASCII.GetString(stsinfo, 0, getLength(stsinfo));
        }
        Logg.Info("TVS Printer serial number: " + serno);
        Logg.Info("TVS Printer serial number Return value: " + res);
        return serno;
    }

    /// <summary>
    /// Counts the bytes before the first zero byte, or the whole array if no byte is zero; for
    /// {0x41, 0x42, 0, 0x43} it returns 2. The callers use it both to test for empty text and as
    /// the decode length.
    /// </summary>
    private static int getLength(byte[] arr)
    {
        int arr_size = 0;
        foreach (byte item in arr)
        {
            if (item == '\x0')
            {
                break;
            }
            arr_size += 1;
        }
        return arr_size;
    }

    /// <summary>
    /// Prints a prompt, reads one console line and echoes the number. int.Parse throws on text that
    /// is not an integer, and Convert.ToUInt32 throws OverflowException on a negative value, so
    /// only non-negative whole numbers come back.
    /// </summary>
    private static uint getUintValue(string displayText)
    {
        Console.WriteLine(displayText);
        int SerialPortNumber = int.Parse(Console.ReadLine());
        Console.WriteLine("You entered {0}", SerialPortNumber);
        var i = Convert.ToUInt32(SerialPortNumber);
        return i;
    }

    /// <summary>
    /// Same prompt and echo as getUintValue, but any int is returned; the Convert call leaves the
    /// parsed value unchanged.
    /// </summary>
    private static int getIntValue(string displayText)
    {
        Console.WriteLine(displayText);
        int SerialPortNumber = int.Parse(Console.ReadLine());
        Console.WriteLine("You entered {0}", SerialPortNumber);
        int i = Convert.ToInt32(SerialPortNumber);
        return i;
    }

    /// <summary>
    /// Counts pages by walking page ends: the first page ends after 30 - (LastLineNo - 1) lines,
    /// each later page 30 lines further on, until an end reaches line_count_total. For LastLineNo 5
    /// and 70 lines the ends are 26, 56 and 86, three steps, so 2 is returned, the number of pages
    /// after the first. With no lines the loop never runs and the result is -1.
    /// </summary>
    public int get_page_count(int LastLineNo, int line_count_total, int page_no_to_be_printed)
    {
        var Logger = new PinpadServices.Logger();
        Logg.Info("PERISVC--->RENDER get_page_count   INFO: Entered");
        int last_printed_line_no = 0;
        // A LastLineNo of 0 and of 1 both mean the first page is not shortened.
        if (LastLineNo == 0)
        {
            last_printed_line_no = 0;
        }
        else
        {
            last_printed_line_no = (LastLineNo - 1);
        }
        int start_printing_no = 0;
        int page_no = 0;
        while (start_printing_no < line_count_total)
        {
            if (start_printing_no == 0)
            {
                start_printing_no = 30 - last_printed_line_no;
            }
            else
            {
                start_printing_no = start_printing_no + 30;
            }
            page_no = page_no + 1;
        }
        return page_no - 1;
    }
    /// <summary>
    /// Returns how many lines of the file come before page page_no_to_be_printed, page 0 being the
    /// first, shortened page. The first page holds 30 - (LastLineNo - 1) lines and each later one
    /// 30, so LastLineNo 5 and page 2 give 26 + 30 = 56; page 0 gives 0 because the loop does not
    /// run. Print drops exactly this many lines from its queue before printing a later page.
    /// </summary>
    public int get_file_line_no(int LastLineNo, int line_count_total, int page_no_to_be_printed)
    {
        var Logger = new PinpadServices.Logger();
        int Count = 0;
        Logg.Info("PERISVC--->RENDER get_file_line_no   INFO: Entered");
        int last_printed_line_no = 0;
        if (LastLineNo == 0)
        {
            last_printed_line_no = 0;
        }
        else
        {
            last_printed_line_no = (LastLineNo - 1);
        }
        int start_printing_no = 0;
        int No_to_count1 = 0;
        int flag1 = 0;
        while (Count < page_no_to_be_printed)
        {
            // flag1 is zero only on the first pass, so the shortened first page is counted once
            // and every later pass adds a full 30.
            if (flag1 == 0)
            {
                Count = 0;
                start_printing_no = Count + (30 - last_printed_line_no);
            }
            else
            {
                start_printing_no = start_printing_no + 30;
            }

            No_to_count1 = No_to_count1 + 1;
            flag1 = flag1 + 1;
            Count = Count + 1;
        }
        return start_printing_no;
    }

    /// <summary>
    /// Decrypts a passbook record and prints its lines, returning "1|pages|lines|page" when the
    /// queue empties or a page fills, or "Error:-code|pages|lines|page" on a status or write
    /// failure. Here pages is get_page_count, lines is how many data lines this call printed, and
    /// page echoes page_to_be_printed. Filename carries the encrypted text itself, not a path.
    /// resume_line_no counts data lines on the current page; after 15 of them six blank binding
    /// lines are fed, and at 30 the page is ejected.
    /// </summary>
    public string Print(string Filename, string key, string Portno, int lastLineNo, string barcode, string page_to_be_printed)
    {
        Logg.Debug("Tvs line 16 issue fix-test");
        var Logger = new PinpadServices.Logger();
        // Starting resume_line_no at lastLineNo - 1 places the next data line on passbook line
        // lastLineNo once the blank feeds below have run.
        int last_printed_line_no = lastLineNo;
        int resume_line_no = last_printed_line_no - 1;
        int start_printing_no = 0;
        int No_to_count1 = 0;
        int flag1 = 0;
        string hexvalue1 = "";
        uint printOutputLength = Convert.ToUInt32(Encoding.ASCII.GetBytes(hexvalue1).Length);
        string out_msg = " ";
        string filename = Filename;
        int line_count_total;
        string file_encode = "";
        int receiptPrintRetry1 = 0;
        int CounterINC = 0;
        // Filename is written as the content of the staging file; a null or empty value is
        // rejected before anything touches the disk.
        if (!String.IsNullOrEmpty(filename) && filename != "")
        {
            System.IO.File.WriteAllText(@"C:\\OBDAVIOKioskPinpad\\Passbook_encode.txt", filename);
            if (System.IO.File.Exists(@"C:\\OBDAVIOKioskPinpad\\Passbook_encode.txt"))
            {
                Logg.Info("PRINT PERISVC---> render INFO: FILE WRITTEN");
            }
            else
            {
                out_msg = "Error:-SVC_ERR_FILE_NOT_PRESENT";
                Logg.Info("PERISVC--->render   INFO:" + out_msg);
                return out_msg;
            }
        }
        else
        {
            Logg.Info("The Passbook record is not proper format");
            out_msg = "Error:-SVC_ERR_INVALID_FILE";
            Logg.Info("PERISVC--->render   INFO:" + out_msg);
            return out_msg;
        }
        // From here filename names the staging file, and this path is what the later deletes
        // remove.
        filename = @"C:\\OBDAVIOKioskPinpad\\Passbook_encode.txt";
        if (System.IO.File.Exists(filename))
        {
            // Trim removes leading and trailing whitespace, including a trailing newline, before
            // the text is Base64-decoded.
            file_encode = System.IO.File.ReadAllText(filename, Encoding.UTF8).Trim();
            Logg.Info("PRINT PERISVC--->render INFO: FILE Encode READ");
        }
        else
        {
            out_msg = "Error:-SVC_ERR_FILE_NOT_PRESENT|0|0|0";
            Logg.Info("PERISVC--->render   INFO:" + out_msg);
            if (System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
            }
            return out_msg;
        }
        if (file_encode == "")
        {
            out_msg = "Error:-SVC_ERR_INVALID_FILE|0|0|0";
            Logg.Info("PERISVC--->render   INFO:" + out_msg);
            if (System.IO.File.Exists(filename))
            {
                System.IO.File.Delete(filename);
            }
            return out_msg;
        }
        // AES_decrypt catches its own exceptions and returns null, so a null or empty result is
        // the only sign of a wrong key or damaged text.
        var decrypted_val = AES_decrypt(file_encode, key);
        if (decrypted_val == "" || decrypted_val == null)
        {
            out_msg = "Error:-SVC_ERR_FILE_DECRYPTION_FAILED|0|0|0";
            Logg.Info("PERISVC--->render   INFO:" + out_msg);
            System.IO.File.Delete(filename);
            return out_msg;
        }
        // The plaintext goes to a second file and is read back line by line, so each line break in
        // the decrypted text yields one queue entry.
        string tvs_print_file_path = @"C:\OBDAVIOKioskPinpad\PASSBOOK_decode.txt";
        System.IO.File.WriteAllText(tvs_print_file_path, decrypted_val);
        if (System.IO.File.Exists(tvs_print_file_path))
        {
            System.IO.File.ReadAllLines(tvs_print_file_path);
        }
        else
        {
            out_msg = "Error:-SVC_ERR_FILE_NOT_PRESENT|0|0|0";
            Logg.Info("PERISVC--->render   INFO:" + out_msg);
            return out_msg;
        }
        System.Collections.Generic.Queue<String> Data_Queue = new System.Collections.Generic.Queue<String>(System.IO.File.ReadLines(tvs_print_file_path));
        line_count_total = Data_Queue.Count;
        // page_count is computed from the full file before any lines are skipped, so it reflects
        // the whole record.
        int page_count = get_page_count(last_printed_line_no, line_count_total, Convert.ToInt32(page_to_be_printed));
        uint res = SP40LibWrapper.PrtLoad();
        Logg.Info("PERISVC--->render   INFO: load status-" + res);
        SP40LibWrapper.PRTFORM pForm = ReceiptForm();
        uint retVal = PrtSetForm(ref pForm);
        Logg.Info("PERISVC--->render   INFO: PrtSetForm Status ---->  " + retVal);
        retVal = 39;
        // Despite its name, filePrintPageCount is a line count: the number of lines that pages
        // before page_to_be_printed hold, per get_file_line_no.
        int filePrintPageCount = get_file_line_no(lastLineNo, line_count_total, Convert.ToInt32(page_to_be_printed));
        // Any page other than "0" starts at the top of a fresh page: the resume position is
        // cleared and the lines of earlier pages are dropped. Dequeue throws
        // InvalidOperationException if the file holds fewer lines than that count.
        if (page_to_be_printed != "0")
        {
            resume_line_no = 0;
            last_printed_line_no = 0;
            for (int ii = 0; ii < filePrintPageCount; ii++)
            {
                Data_Queue.Dequeue();
            }
        }
        Logg.Info("PERISVC--->render   INFO:Lines count" + Data_Queue.Count());
        Logg.Info("PERISVC--->render   INFO:which page data need to print" + page_to_be_printed);
        if (last_printed_line_no != 0)
        {
            No_to_count1 = 0;
            for (; No_to_count1 < last_printed_line_no - 1; No_to_count1++)
            {
                hexvalue1 = "\r\n";
                byte[] Set_Bind_Fir = Encoding.ASCII.GetBytes(hexvalue1);
                printOutputLength = Convert.ToUInt32(Set_Bind_Fir.Length);
                retVal = PrtWrite(Set_Bind_Fir, printOutputLength);
                Logg.Debug("Set Last Line Number");
            }
        }
        if (last_printed_line_no > 15)
        {
            No_to_count1 = 0;
            for (; No_to_count1 < 6; No_to_count1++)
            {
                hexvalue1 = "\r\n";
                byte[] Binding_Area = Encoding.ASCII.GetBytes(hexvalue1);
                printOutputLength = Convert.ToUInt32(Binding_Area.Length);
                retVal = PrtWrite(Binding_Area, printOutputLength);
                flag1 = flag1 + 1;
                Logg.Debug("Blank Line for bind Area after Last Line Set");
            }
        }
        // Each pass checks printer status, then either ends the page, feeds one binding blank or
        // prints the queue head. A blank feed does not advance resume_line_no, so at position 15
        // the loop feeds blanks until flag1 reaches 6 before printing resumes.
        while (Data_Queue.Count > 0)
        {
            uint ret = PrtStatus();

            Logg.Info("PERISVC--->render   INFO:st status" + ret);
            if (ret == 0)
            {
                // A page of 30 data lines ends this call with success even if lines remain in the
                // queue. For lastLineNo 5 on page "0": 4 feeds, 11 lines up to position 15, 6
                // blanks, 15 lines up to 30, so 26 lines, matching get_file_line_no for page 1.
                if (resume_line_no == 30)
                {
                    resume_line_no = 0;
                    flag1 = 0;
                    receiptPrintRetry1 = receiptPrintRetry1 + 1;
                    Logg.Debug("30 th line is printed");
                    SP40LibWrapper.PrtEject();
                    SP40LibWrapper.PrtClose();
                    out_msg = "1|";
                    out_msg = out_msg + page_count + "|" + CounterINC + "|" + page_to_be_printed;
                    if (System.IO.File.Exists(tvs_print_file_path))
                    {
                        System.IO.File.Delete(tvs_print_file_path);
                    }
                    if (System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);
                    }
                    Logg.Info("PERISVC--->render   INFO: RESULT ----->" + out_msg);
                    Logg.Debug("PERISVC--->render   DEBUG: RESULT ----->" + out_msg);
                    return out_msg;
                }
                else
                {
                    if (resume_line_no == 15 && flag1 < 6)
                    {
                        hexvalue1 = "\r\n";
                        byte[] Binding_Area = Encoding.ASCII.GetBytes(hexvalue1);
                        printOutputLength = Convert.ToUInt32(Binding_Area.Length);
                        retVal = PrtWrite(Binding_Area, printOutputLength);
                        flag1 = flag1 + 1;
                        Logg.Debug("Blank Line for bind Area");
                    }
                    else
                    {
                        // Peek rather than Dequeue: the line leaves the queue only after PrtWrite
                        // returns 0.
                        hexvalue1 = Data_Queue.Peek() + "\r\n";
                        byte[] PrintData = Encoding.ASCII.GetBytes(hexvalue1);
                        printOutputLength = Convert.ToUInt32(PrintData.Length);
                        retVal = PrtWrite(PrintData, printOutputLength);
                        Logg.Debug("prtwritle status:-:" + retVal);
                        if (retVal == 0)
                        {
                            // start_printing_no, resume_line_no and CounterINC each move by one
                            // per printed data line; CounterINC is the lines figure in the result.
                            start_printing_no = start_printing_no + 1;
                            resume_line_no = resume_line_no + 1;
                            CounterINC = CounterINC + 1;
                            // Within this branch retVal is 0, so the dequeue case is the one
                            // taken.
                            switch (retVal)
                            {
                                case 0:     // PRT_SUCCESS
                                            // line printed
                                    Data_Queue.Dequeue();
                                    break;
                                case 1:
                                    Logg.Info("PERISVC--->render   INFO: Print interrupted");
                                    break;
                                case 13:
                                    Logg.Info("PERISVC--->render   INFO: Printer not connected. Please handle error");
                                    break;
                                // On the library's wait code this ejects, drops the line, resets,
                                // and reopens USB001 every 500 ms until load succeeds or a console
                                // key is pressed, then restores the form.
                                case 0xffffffff:
                                    // PRT_WAIT
                                    var abort = false;
                                    Thread userAbortThread = new Thread(() => {
                                        Console.ReadKey();
                                        abort = true;
                                    });
                                    userAbortThread.Start();
                                    SP40LibWrapper.PrtEject();

                                    Data_Queue.Dequeue();

                                    Thread.Sleep(500);
                                    SP40LibWrapper.PrtReset();

                                    uint res1 = 0xFFFFFFF;
                                    do
                                    {
                                        SP40LibWrapper.PrtClose();
                                        Thread.Sleep(500);
                                        SP40LibWrapper.PrtOpen("USB001");
                                        res1 = SP40LibWrapper.PrtLoad();
                                    } while (!abort && res1 != 0);
                                    userAbortThread.Abort();
                                    SP40LibWrapper.PrtSetForm(ref pForm);
                                    break;
                                case 34:
                                    Logg.Info("PERISVC--->render   INFO:Last line reached");
                                    break;
                                case 35:
                                    Logg.Info("Paper ran out");
                                    break;
                                case 43:
                                    Logg.Info("PERISVC--->render   INFO: Too many characters in a single line");
                                    break;
                                case 33:
                                    Logg.Info("PERISVC--->render   INFO:Paper jammed");
                                    break;
                                case 39:
                                    Logg.Info("PERISVC--->render   INFO: Unknown error");
                                    break;
                                default:
                                    Logg.Info("PERISVC--->render   INFO:Other error, return code: {0}");
                                    break;
                            }
                        }
                        else
                        {
                            // A failed write ejects the document, closes the port, deletes both
                            // staging files and returns the write code with the counts reached so
                            // far.
                            Logg.Info("PERISVC--->render print ret writing error:-" + retVal);
                            SP40LibWrapper.PrtEject();
                            SP40LibWrapper.PrtClose();
                            out_msg = "Error:-" + retVal + "|";
                            out_msg = out_msg + page_count + "|" + CounterINC + "|" + page_to_be_printed;
                            if (System.IO.File.Exists(tvs_print_file_path))
                            {
                                System.IO.File.Delete(tvs_print_file_path);
                            }
                            if (System.IO.File.Exists(filename))
                            {
                                System.IO.File.Delete(filename);
                            }
                            Logg.Info("PERISVC--->render   INFO: RESULT ----->" + out_msg);
                            return out_msg;
                        }
                    }
                }
            }
            else
            {
                // Any non-zero status ends the job at once: the document is ejected, the port
                // closed, the staging files deleted and the status number returned with the counts
                // so far.
                if (ret != 0)
                {
                    Logg.Debug("print sataus error:-" + ret);
                    SP40LibWrapper.PrtEject();
                    SP40LibWrapper.PrtClose();
                    out_msg = "Error:-" + ret + "|";
                    out_msg = out_msg + page_count + "|" + CounterINC + "|" + page_to_be_printed;
                    if (System.IO.File.Exists(tvs_print_file_path))
                    {
                        System.IO.File.Delete(tvs_print_file_path);
                    }
                    if (System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);
                    }
                    Logg.Info("PERISVC--->render   INFO:RESULT ----->" + out_msg);
                    return out_msg;
                }
            }
        }
        // The queue emptied before position 30: success, with the same field layout as the
        // page-end return.
        out_msg = "1|";
        out_msg = out_msg + page_count + "|" + CounterINC + "|" + page_to_be_printed;
        if (System.IO.File.Exists(tvs_print_file_path))
        {
            System.IO.File.Delete(tvs_print_file_path);
        }
        if (System.IO.File.Exists(filename))
        {
            System.IO.File.Delete(filename);
        }
        Logg.Info("PERISVC--->render   INFO: RESULT ----->" + out_msg);
        Logg.Debug("RESULT Success----->" + out_msg);
        return out_msg;
    }

    /// <summary>
    /// Each call returns a new struct set to the library's receipt type and the listed font, pitch,
    /// line, top-of-form and margin values with 40 lines; Print and PrintReceipt both pass it to
    /// PrtSetForm by reference.
    /// </summary>
    private static SP40LibWrapper.PRTFORM ReceiptForm()
    {
        SP40LibWrapper.PRTFORM pForm;
        pForm = new SP40LibWrapper.PRTFORM();
        pForm.dwType = (uint)SP40LibWrapper.PRINTFORM.RECEIPT; // (uint)RECEIPT;
        pForm.dwFont = (uint)SP40LibWrapper.PRINTFONT.CG; // CG;
        pForm.dwCPI = (uint)SP40LibWrapper.PRINTPITCH.CPI16; //CPI16;
        pForm.dwLPI = (uint)SP40LibWrapper.PRINTLINE.LPI40; //LPI40;
        pForm.dwTOF = (uint)SP40LibWrapper.PRINTTOF.TOF120; //  TOF120;
        pForm.dwLM = (uint)SP40LibWrapper.PRINTLEFT.LM2;
        pForm.dwLines = 40;
        return pForm;
    }

    /// <summary>
    /// Prints the lines of a transaction receipt in the RECEIPT form, then ejects it. Returns "1",
    /// or "Error:-" and the printer status name when the port, the load or a line fails.
    /// </summary>
    public string PrintReceipt(string[] lines)
    {
        Logg.Info("PERISVC--->print_txn_receipt   INFO: Entered");
        // ALREADYOPEN counts as open, so the load result then decides whether printing starts; any
        // other open code skips printing and is reported through Get_Error_Code.
        uint ret = PrtOpen("USB001");
        if (ret == PRT_SUCCESS || ret == PRT_ERR_ALREADYOPEN)
        {
            ret = PrtLoad();
        }
        if (ret == 0)
        {
            SP40LibWrapper.PRTFORM pForm = ReceiptForm();
            PrtSetForm(ref pForm);
            // Status is read before every line and the loop stops at the first non-zero status or
            // write code, which becomes the result; an empty array prints nothing and returns "1".
            foreach (string line in lines)
            {
                ret = PrtStatus();
                if (ret != 0)
                {
                    break;
                }
                byte[] PrintData = Encoding.ASCII.GetBytes(line + "\r\n");
                ret = PrtWrite(PrintData, Convert.ToUInt32(PrintData.Length));
                if (ret != 0)
                {
                    break;
                }
            }
            // Eject runs after any attempt that got past load, while close runs on every path,
            // including a failed open.
            PrtEject();
        }
        PrtClose();
        // Get_Error_Code is reached only with a non-zero code, since 0 maps to "1" here.
        string out_msg = ret == 0 ? "1" : "Error:-" + Get_Error_Code(ret);
        Logg.Info("PERISVC--->print_txn_receipt   INFO: RESULT ----->" + out_msg);
        return out_msg;
    }

    /// <summary>
    /// Decrypts Base64 text with AES in CBC mode and PKCS7 padding and returns the text read
    /// through a StreamReader, or null after logging when an input is empty, the Base64 is
    /// malformed, the key is rejected or the padding does not check out. The key is a hex string,
    /// two digits per key byte, so 64 digits give the 32 bytes this KeySize names.
    /// </summary>
    public static string AES_decrypt(string cipher_text, string key)
    {
        AesCryptoServiceProvider aes;
        string plaintext = null;
        byte[] iv = new byte[16];
        aes = new AesCryptoServiceProvider();
        aes.BlockSize = 128;
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        try
        {
            if (cipher_text == null || cipher_text.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (key == null || key.Length == 0)
                throw new ArgumentNullException("Key");
            if (iv == null || iv.Length == 0)
                throw new ArgumentNullException("IV");

            // The key passes through UTF-8 bytes and back as ASCII, so any non-ASCII character
            // becomes '?' before hex parsing. Setting Key with a byte count other than 16, 24 or
            // 32 throws, and the catch below handles it.
            aes.Key = HexToByte(Encoding.ASCII.GetString(Encoding.UTF8.GetBytes(key)));
            aes.IV = iv;
            ICryptoTransform decryptor = aes.CreateDecryptor();


            // Base64 decoding happens inside the try, so malformed text is logged and null
            // returned; despite its name, bytePlain holds the cipher bytes.
            byte[] bytePlain = Convert.FromBase64String(cipher_text);
            using (MemoryStream msDecrypt = new MemoryStream(bytePlain))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))

                        // Read the decrypted bytes from the decrypting stream
                        // and place them in a string.
                        plaintext = srDecrypt.ReadToEnd();
                }
            }
        }
        
        catch (Exception exp)
        {
            // Failures end here; plaintext stays null unless ReadToEnd completed.
            Logg.Info("Exception   :  AES_Decrypt :  EXP  :" + exp.Message);
            Console.WriteLine(exp.Message);
        }
        return plaintext;
    }

    /// <summary>
    /// Parses two hex digits per byte, high digit first: "3F" gives 3 &lt;&lt; 4 | 15 = 63. An odd
    /// trailing digit is ignored because the length is halved with integer division. On a non-hex
    /// character the parse throws and the array is returned at full length, filled only up to that
    /// point, with no error raised; a null string throws before the try.
    /// </summary>
    public static byte[] HexToByte(string hexStr)
    {
        byte[] bytes = new byte[hexStr.Length / 2];
        try
        {
            for (int i = 0; i < hexStr.Length / 2; i++)
            {
                var highchar = byte.Parse(hexStr.Substring(2 * i, 1), NumberStyles.HexNumber);
                var lowchar = byte.Parse(hexStr.Substring((2 * i) + 1, 1), NumberStyles.HexNumber);
                int intVal = (highchar << 4) | lowchar;
                bytes[i] = (byte)intVal;
            }
            return bytes;
        }
        catch (Exception)
        {
            return bytes;
        }
    }

    /// <summary>
    /// Opens the USB001 port and turns the library code into a name: 0 becomes "PORT_IS_OPENED",
    /// listed codes become their error names, and any other code "UNKNOWN ERROR". If PrtOpen
    /// throws, the empty initial status is returned; the port is not closed here.
    /// </summary>
    public string PortOpen()
    {
        long i = 100;
        string status = "";
        try
        {
            i = PrtOpen("USB001");
            switch (i)
            {
                case 0:
                    //PRT_SUCCESS
                    status = "PORT_IS_OPENED";
                    break;
                case 22:
                    //PRT_ERR_BUFFERSIZE
                    status = "PRT_ERR_BUFFERSIZE";
                    break;
                case 32:
                    //PRT_ERR_COVEROPEN
                    status = "PRT_ERR_COVEROPEN";
                    break;
                case 20:
                    //PRT_ERR_INVALIDPARAM
                    status = "PRT_ERR_INVALIDPARAM";
                    break;
                case 41:
                    //PRT_ERR_MAGREAD
                    status = "PRT_ERR_MAGREAD";
                    break;
                case 40:
                    //PRT_ERR_MAGWRITE
                    status = "PRT_ERR_MAGWRITE";
                    break;
                case 42:
                    //PRT_ERR_NOMAGDATA
                    status = "PRT_ERR_NOMAGDATA";
                    break;
                case 52:
                    //PRT_ERR_NOBARDATA
                    status = "PRT_ERR_NOBARDATA";
                    break;
                case 51:
                    //PRT_ERR_BARREAD
                    status = "PRT_ERR_BARREAD";
                    break;
                case 13:
                    //PRT_ERR_WRITEPORT
                    status = "PRT_ERR_WRITEPORT";
                    break;
                case 39:
                    //PRT_ERR_UNKNOWN
                    status = "PRT_ERR_UNKNOWN";
                    break;
                case 14:
                    //PRT_ERR_READPORT
                    status = "PRT_ERR_READPORT";
                    break;
                case 31:
                    //PRT_ERR_OFFLINE
                    status = "PRT_ERR_OFFLINE";
                    break;
                case 21:
                    //PRT_ERR_NOTSUPPORTED
                    status = "PRT_ERR_NOTSUPPORTED";
                    break;
                case 10:
                    //PRT_ERR_NOTOPEN
                    status = "PRT_ERR_NOTOPEN";
                    break;
                case 12:
                    //PRT_ERR_NOTCONNECTED
                    status = "PRT_ERR_NOTCONNECTED";
                    break;
                case 11:
                    //PRT_ERR_ALREADYOPEN
                    status = "PRT_ERR_ALREADYOPEN";
                    break;
                case 15:
                    //PRT_ERR_TIMEOUT
                    status = "PRT_ERR_TIMEOUT";
                    break;
                case 33:
                    //PRT_ERR_PAPERJAM
                    status = "PRT_ERR_PAPERJAM";
                    break;
                case 23:
                    //PRT_ERR_UNSUPPORTEDFORMAT
                    status = "PRT_ERR_UNSUPPORTEDFORMAT";
                    break;
                case 90:
                    //PRT_ERR_NOMEMORY
                    status = "PRT_ERR_NOMEMORY";
                    break;
                case 61:
                    //PRT_ERR_SCANWRITEFILE
                    status = "PRT_ERR_SCANWRITEFILE";
                    break;
                case 60:
                    //PRT_ERR_SCAN
                    status = "PRT_ERR_SCAN";
                    break;
                default:
                    status = "UNKNOWN ERROR";
                    break;
            }
        }
        catch (Exception)
        {
            return status;
        }
        return status;
    }

    /// <summary>
    /// Maps a library return code to its error name, or to "UNKNOWN ERROR" for codes not listed,
    /// including 0. Unlike PortOpen it has a case for 30 and none for 23.
    /// </summary>
    public string Get_Error_Code(uint status)
    {
        string status_val = "";
        switch (status)
        {
            case 30:
                //PRT_ERR_BUSY
                status_val = "PRT_ERR_BUSY";
                break;
            case 22:
                //PRT_ERR_BUFFERSIZE
                status_val = "PRT_ERR_BUFFERSIZE";
                break;
            case 32:
                //PRT_ERR_COVEROPEN
                status_val = "PRT_ERR_COVEROPEN";
                break;
            case 20:
                //PRT_ERR_INVALIDPARAM
                status_val = "PRT_ERR_INVALIDPARAM";
                break;
            case 41:
                //PRT_ERR_MAGREAD
                status_val = "PRT_ERR_MAGREAD";
                break;
            case 40:
                //PRT_ERR_MAGWRITE
                status_val = "PRT_ERR_MAGWRITE";
                break;
            case 42:
                //PRT_ERR_NOMAGDATA
                status_val = "PRT_ERR_NOMAGDATA";
                break;
            case 52:
                //PRT_ERR_NOBARDATA  
                status_val = "PRT_ERR_NOBARDATA";
                break;
            case 51:
                //PRT_ERR_BARREAD
                status_val = "PRT_ERR_BARREAD";
                break;
            case 13:
                //PRT_ERR_WRITEPORT
                status_val = "PRT_ERR_WRITEPORT";
                break;
            case 39:
                //PRT_ERR_UNKNOWN
                status_val = "PRT_ERR_UNKNOWN";
                break;
            case 14:
                //PRT_ERR_READPORT
                status_val = "PRT_ERR_READPORT";
                break;
            case 31:
                //PRT_ERR_OFFLINE
                status_val = "PRT_ERR_OFFLINE";
                break;
            case 21:
                //PRT_ERR_NOTSUPPORTED
                status_val = "PRT_ERR_NOTSUPPORTED";
                break;
            case 10:
                //PRT_ERR_NOTOPEN
                status_val = "PRT_ERR_NOTOPEN";
                break;
            case 12:
                //PRT_ERR_NOTCONNECTED
                status_val = "PRT_ERR_NOTCONNECTED";
                break;
            case 11:
                //PRT_ERR_ALREADYOPEN
                status_val = "PRT_ERR_ALREADYOPEN";
                break;
            case 15:
                //PRT_ERR_TIMEOUT
                status_val = "PRT_ERR_TIMEOUT";
                break;
            case 33:
                //PRT_ERR_PAPERJAM
                status_val = "PRT_ERR_PAPERJAM";
                break;
            case 90:
                //PRT_ERR_NOMEMORY
                status_val = "PRT_ERR_NOMEMORY";
                break;
            case 61:
                //PRT_ERR_SCANWRITEFILE
                status_val = "PRT_ERR_SCANWRITEFILE";
                break;
            case 60:
                //PRT_ERR_SCAN
                status_val = "PRT_ERR_SCAN";
                break;
            default:
                status_val = "UNKNOWN ERROR";
                break;
        }
        return status_val;
    }

    /// <summary>
    /// Opens COM11, loads the document and reads a barcode into a 512-byte buffer, returning "1|"
    /// plus the text before the first zero byte. A failed read ejects, closes and returns the
    /// not-detected error; a failed open or load returns "Error:-" with the Get_Error_Code name. An
    /// exception returns whatever Result held, "" if it came before any result was set.
    /// </summary>
    public string barCode()
    {
        var Logger = new PinpadServices.Logger();
        var Result = "";
        try
        {
            uint openStatus = PrtOpen("COM11");
            if (openStatus == PRT_SUCCESS || openStatus == PRT_ERR_ALREADYOPEN)
            {
                Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + openStatus);
                var printerStatus = PrtStatus();
                printerStatus = 0;
                if (printerStatus == 0)
                {
                    var loadStatus = PrtLoad();
                    Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + loadStatus);
                    if (loadStatus == (int)(SP40LibWrapper.PRINTRETVAL.PRT_SUCCESS))
                    {
                        uint bar = 0;
                        if (bar == 0 || bar == 1)
                        {
                            uint maxchars = 512,
                             chars = 0;
                            byte[] hexvalue = new byte[512];
                            if (hexvalue != null)
                            {
                                // maxchars hands the buffer size to the library; chars is written
                                // back, but the text length comes from the first zero byte
                                // instead.
                                var ret = PrtBarRead(hexvalue, ref maxchars, ref chars);
                                Logg.Info("TVS Printer Return value: " + ret);
                                // Decoding all 512 bytes and cutting at the first '\0' drops the
                                // unused tail of the buffer; if no zero byte exists, all 512
                                // characters are kept.
                                string check = System.Text.Encoding.ASCII.GetString(hexvalue);
                                int nullIndex = check.IndexOf('\0');
                                string resp = nullIndex >= 0 ? check.Substring(0, nullIndex) : check;
                                if (ret == (uint)SP40LibWrapper.PRINTBARCODERET.PRT_BAR_SUCCESS)
                                {
                                    Result = "1" + "|" + resp;
                                    Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + (Result));
                                    return Result.ToString();
                                }
                                else
                                {
                                    Result = "Error:-SVC_ERR_BARCODE_NOT_DETECTED";
                                    PrtEject();
                                    PrtClose();
                                    Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + (Result));
                                    return Result;
                                }
                            }
                        }
                        else
                        {
                            SP40LibWrapper.PrtClose();
                            Result = "Error:-";
                            string status_val = "PRT_PAPER_NOTPRESENT";
                            Result = Result + status_val;
                            Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + (Result));
                            return Result;
                        }
                    }
                    else
                    {
                        SP40LibWrapper.PrtClose();
                        Result = "Error:-";
                        var test1 = Get_Error_Code(loadStatus);
                        Result = Result + test1;
                        Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + (Result));
                        return Result;
                    }

                }
                else
                {
                    SP40LibWrapper.PrtClose();
                    Result = "Error:-";
                    var test1 = Get_Error_Code(printerStatus);
                    Result = Result + test1;
                    Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + (Result));
                    return Result;
                }
                return Result;
            }
            Result = "Error:-";
            var test = Get_Error_Code(openStatus);
            Result = Result + test;
            Logg.Info("PERISVC--->CAPTURE   INFO:  STATUS" + (Result));
            return Result;
        }
        catch (Exception ex)
        {
            Logg.Info("EXCEPTION OCCURED" + ex);
            return Result;
        }
    }

    /// <summary>
    /// Opens the port by the name "USB", ejects the document and closes, then maps the result: 0
    /// gives "ONLINE", 15 and 32 their names, anything else "UNKNOWN ERROR". If the open fails, its
    /// code is the one mapped; an exception returns "".
    /// </summary>
    public string PortEject()
    {
        uint receipt = 100;
        string status = "";
        try
        {
            receipt = PrtOpen("USB");
            if (receipt == PRT_SUCCESS || receipt == PRT_ERR_ALREADYOPEN)
            {
                PrtStatus();
                if (receipt == PRT_SUCCESS || receipt == PRT_ERR_ALREADYOPEN)
                {
                    receipt = PrtEject();
                }
                PrtClose();
            }
            switch (receipt)
            {
                case 0:
                    status = "ONLINE";
                    break;
                case 15:
                    status = "ERR_TIMEOUT";
                    break;
                case 32:
                    status = "COVER OPEN";
                    break;
                default:
                    status = "UNKNOWN ERROR";
                    break;
            }
        }
        catch (Exception) { }
        return status;
    }
}
