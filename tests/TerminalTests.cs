/*
 * Tests the terminal routes for status and the kept guid, logs, and the EMV issuer-reply check,
 * all posted through the shared fixture. The guid tests change the stored guid, so each one
 * deletes it first or last, which leaves the next test a fresh one.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

[Collection("service")]
public class TerminalTests
{
    private const string Arpc = "11223344556677880000";
    private readonly ServiceFixture service;

    public TerminalTests(ServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>
    /// Requires sts 1 and a 64-character unique_id, then returns the guid so that successive reads
    /// can be compared.
    /// </summary>
    private string Guid()
    {
        JObject status = JObject.Parse(service.Post("get_status", "{}"));
        Assert.Equal("1", (string)status["error_data"]["sts"]);
        Assert.Equal(64, ((string)status["data"]["unique_id"]).Length);
        return (string)status["data"]["guid"];
    }

    [Fact]
    public void The_guid_is_kept_until_it_is_deleted()
    {
        // Clears any guid left by an earlier test; the answer is ignored because either 1 or 0 is
        // fine here.
        service.Post("del_GUID", "{}");
        string guid = Guid();
        Assert.Matches("^[0-9A-F]{64}$", guid);
        Assert.Equal(guid, Guid());
        // 1 means a guid was removed; 0 means none was left to remove.
        Assert.Equal("1", service.Post("del_GUID", "{}"));
        Assert.Equal("0", service.Post("del_GUID", "{}"));
        Assert.NotEqual(guid, Guid());
    }

    [Fact]
    public void A_kept_guid_shorter_than_the_machine_hash_leaves_the_rest_of_the_hash_in_the_unique_id()
    {
        string[] uniqueIds = new[] { 64, 32 }.Select(digits =>
        {
            // Stores 64 zeros, then 32 zeros, each followed by a bar, as the kept guid; the
            // unique_id read after each must match.
            File.WriteAllText(Path.Combine(service.Folder, @"C:\OBDAVIOKioskPinpad\config\GUID.txt"), new string('0', digits) + "|");
            return (string)JObject.Parse(service.Post("get_status", "{}"))["data"]["unique_id"];
        }).ToArray();
        service.Post("del_GUID", "{}");
        Assert.Equal(uniqueIds[0], uniqueIds[1]);
    }

    [Fact]
    public void GetLogs_shows_what_the_routes_logged()
    {
        service.Post("get_status", "{}");
        Assert.Contains("get_status   :  INFO : Entered", service.Post("get_logs", "{}"));
    }

    /// <summary>
    /// Tag 91 with length 0A holds 10 bytes, the 20 hex digits of Arpc, and the part after the bar
    /// is the response code. A matching ARPC with 00 succeeds and with 05 is declined. An ARPC that
    /// differs in its last digit asks for a reversal that carries the simulated 9F02 amount, and a
    /// missing bar gives -304.
    /// </summary>
    [Theory]
    [InlineData("910A" + Arpc + "|00", "SUCCESS")]
    [InlineData("910A" + Arpc + "|05", "TXN_DECLINED")]
    [InlineData("910A11223344556677880001|00", "TXN_REVERSAL|9F0206000000150000")]
    [InlineData("910A" + Arpc, "Error:-304")]
    public void The_card_decides_on_the_issuer_reply(string tagvalues, string answer)
    {
        service.Pad("AF60S");
        service.Sim("pinpad=AF60S", "arpc=" + Arpc, "tlv.9F02=000000150000");
        Assert.StartsWith(answer, service.Post("get_status_emvtxn", "{\"tagvalues\":\"" + tagvalues + "\"}"));
    }
}
