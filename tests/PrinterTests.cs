/*
 * Checks the printer routes of the same service and compares each reply with the lines the printer
 * wrote. The routes are render of an encrypted passbook, control, capture, print_txn_receipt and
 * get_info. Printer and Sim rewrite the device file and delete the previous print, so Printed
 * shows only what the current step printed.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("service")]
public class PrinterTests
{
    /// <summary>
    /// 64 hex characters, a 32-byte AES-256 key for Passbook.
    /// </summary>
    private const string Key = "000102030405060708090A0B0C0D0E0F101112131415161718191A1B1C1D1E1F";
    private readonly ServiceFixture service;

    public PrinterTests(ServiceFixture service)
    {
        this.service = service;
    }

    private void Printer(params string[] more)
    {
        service.Sim(new[] { "printer.id=TVS0001", "printer.firmware=FW2.1", "printer.barcode=PB1234567890" }.Concat(more).ToArray());
    }

    private static string[] Lines(int from, int count)
    {
        return Enumerable.Range(from, count).Select(i => "LINE " + i).ToArray();
    }

    private static string[] Blank(int count)
    {
        return Enumerable.Repeat("", count).ToArray();
    }

    /// <summary>
    /// Opens the port before each render. In these tests the reply's third field is the number of
    /// lines printed, and the fourth echoes page_to_be_printed.
    /// </summary>
    private string Render(string file, string key, int lastLineNo, string page)
    {
        service.Post("control", "{\"action\":\"open\"}");
        return service.Post("render", new JObject { ["Filename"] = file, ["key"] = key, ["Portno"] = "USB001", ["lastLineNo"] = lastLineNo.ToString(), ["barcode"] = "PB1234567890", ["page_to_be_printed"] = page }.ToString());
    }

    [Fact]
    public void Render_prints_a_page_with_the_binding_area_then_the_next_page()
    {
        Printer();
        string passbook = ServiceFixture.Passbook(Key, Lines(1, 40));
        // With lastLineNo 1 and page 0, 30 of the 40 lines print as 15 lines, six blank lines for
        // the binding area and 15 more. The final CRLF then leaves a trailing empty entry in
        // Printed.
        Assert.Equal("1|1|30|0", Render(passbook, Key, 1, "0"));
        Assert.Equal(Lines(1, 15).Concat(Blank(6)).Concat(Lines(16, 15)).Concat(Blank(1)), service.Printed());

        Printer();
        Assert.Equal("1|1|10|1", Render(passbook, Key, 1, "1"));
        Assert.Equal(Lines(31, 10).Concat(Blank(1)), service.Printed());
    }

    [Fact]
    public void Render_resumes_below_the_last_printed_line()
    {
        Printer();
        Assert.Equal("1|0|3|0", Render(ServiceFixture.Passbook(Key, Lines(1, 3)), Key, 20, "0"));
        Assert.Equal(Blank(19 + 6).Concat(Lines(1, 3)).Concat(Blank(1)), service.Printed());
    }

    /// <summary>
    /// An empty file gives a bare error with no counts, a key with its bytes reversed fails
    /// decryption with zero counts, and neither case prints anything.
    /// </summary>
    [Theory]
    [InlineData("", Key, "Error:-SVC_ERR_INVALID_FILE")]
    [InlineData("passbook", "1F1E1D1C1B1A191817161514131211100F0E0D0C0B0A09080706050403020100", "Error:-SVC_ERR_FILE_DECRYPTION_FAILED|0|0|0")]
    public void Render_refuses_a_missing_file_or_a_wrong_key(string file, string key, string error)
    {
        Printer();
        Assert.Equal(error, Render(file == "" ? "" : ServiceFixture.Passbook(Key, Lines(1, 3)), key, 1, "0"));
        Assert.Empty(service.Printed());
    }

    [Fact]
    public void A_printer_status_error_stops_the_print()
    {
        // printer.paper=10 lets ten lines print before the error, and the reply still counts those
        // ten.
        Printer("printer.paper=10");
        Assert.Equal("Error:-35|0|10|0", Render(ServiceFixture.Passbook(Key, Lines(1, 20)), Key, 1, "0"));
        Assert.Equal(Lines(1, 10).Concat(Blank(1)), service.Printed());
    }

    [Theory]
    [InlineData("printer.barcode=PB1234567890", "1", "PB1234567890")]
    [InlineData("printer.barcode=", "0", null)]
    public void Capture_reads_the_passbook_barcode(string barcode, string sts, string result)
    {
        // Only the barcode line is written, so capture reads the given value; an empty value
        // answers sts 0 with no result.
        service.Sim(barcode);
        JObject reply = JObject.Parse(service.Post("capture", "{}"));
        Assert.Equal(sts, (string)reply["error"]["sts"]);
        Assert.Equal(result, (string)reply["data"]["result"]);
        Assert.Equal(result == null ? "SVC_ERR_BARCODE_NOT_DETECTED" : "000", (string)reply["error"]["sc"]);
    }

    [Theory]
    [InlineData("0", "ONLINE")]
    [InlineData("32", "COVER OPEN")]
    public void Control_ejects_the_passbook(string status, string answer)
    {
        Printer("printer.status=" + status);
        // After an eject, open answers PORT_IS_OPENED; the reply of the last eject is not checked.
        Assert.Equal(answer, service.Post("control", "{\"action\":\"eject\"}"));
        Assert.Equal("PORT_IS_OPENED", service.Post("control", "{\"action\":\"open\"}"));
        service.Post("control", "{\"action\":\"eject\"}");
    }

    [Theory]
    [InlineData("0", "1")]
    [InlineData("32", "Error:-PRT_ERR_COVEROPEN")]
    public void A_transaction_receipt_is_printed(string status, string answer)
    {
        Printer("printer.status=" + status);
        Assert.Equal(answer, service.Post("print_txn_receipt", "{\"receipt\":[\"CASH WITHDRAWAL\",\"AMOUNT 1500.00\"]}"));
        // With status 32 the receipt is refused and nothing prints; with 0 both lines print,
        // followed by the trailing empty entry.
        Assert.Equal(status == "0" ? new[] { "CASH WITHDRAWAL", "AMOUNT 1500.00", "" } : new string[0], service.Printed());
    }

    [Fact]
    public void GetInfo_for_the_printer_answers_its_id_and_firmware()
    {
        Printer();
        JObject info = JObject.Parse(service.Post("get_info", "{\"peri\":\"printer\"}"));
        Assert.Equal("TVS0001", (string)info["detail"]["peri_app"]["id"]);
        Assert.Equal("FW2.1", (string)info["detail"]["peri_app"]["ver"]);
        // The id and firmware come from the device file, while the model is expected as a fixed
        // name.
        Assert.Equal("E_Passbook_Printer", (string)info["detail"]["peri"]["model"]);
    }
}
