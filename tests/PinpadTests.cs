/*
 * Drives the running service's read_card_info and load_device_key routes over HTTP for several pad
 * models and checks the exact replies. Each card read first names the pad in Config.xml through
 * Pad, then rewrites the device file through Sim, so the pad answers with that test's card, PIN
 * blocks and tags. A successful read is a pipe-separated record whose fields these tests index: 2
 * the PAN, 3 the expiry, 4 track 2, 5 the name, 6 and 7 PIN blocks, 8 the tag data. A refusal is a
 * single "Error:-code" string.
 */
using System;
using System.Linq;
using Xunit;

[Collection("service")]
public class PinpadTests
{
    /// <summary>
    /// PIN blocks the pad hands back one per request, in the order of the pin= line; Swipe lists
    /// Pin, NewPin, NewPin, so a PIN change gets the old block, then a new one and a matching
    /// confirmation.
    /// </summary>
    private const string Pin = "1234567890ABCDEF", NewPin = "FEDCBA0987654321";
    /// <summary>
    /// 32 hex characters, the length load_device_key accepts; the 16-character key below is
    /// refused.
    /// </summary>
    private const string Key = "0123456789ABCDEF0123456789ABCDEF";
    /// <summary>
    /// Both tracks carry the same PAN and the expiry 3012 that the reply's fourth field echoes.
    /// </summary>
    private static readonly string[] Swipe =
    {
        "serial=PAD0001", "firmware=V1", "card=swipe", "pin=" + Pin + "," + NewPin + "," + NewPin,
        "track1=B4111111111111111^KUMAR/RAVI                ^30121010000000000000",
        "track2=4111111111111111=30121010000000000000"
    };
    /// <summary>
    /// The chip card's tags without the usage control, issuer country and expiry, which ChipCard
    /// appends so tests can vary them; the 9F26 value here is the one the chip test finds in field
    /// 8.
    /// </summary>
    private static readonly string[] Chip =
    {
        "serial=PAD0001", "firmware=V1", "card=chip", "pin=" + Pin,
        "track2=4111111111111111=30121010000000000000",
        "tlv.4F=A0000000031010", "tlv.5A=4111111111111111", "tlv.5F20=4B554D41522F52415649",
        "tlv.57=343131313131313131313131313131313D33303132313031", "tlv.5F34=01", "tlv.82=3900",
        "tlv.84=A0000000031010", "tlv.8E=000000000000000042031E031F00", "tlv.95=0000000000",
        "tlv.9F08=008C", "tlv.9F10=06010A03A00000", "tlv.9F1E=3132333435363738", "tlv.9F26=1122334455667788",
        "tlv.9F27=80", "tlv.9F34=420300", "tlv.9F36=0012", "tlv.9F41=00000001"
    };
    private readonly ServiceFixture service;

    public PinpadTests(ServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>
    /// Device-file lines are read in order and a later key replaces an earlier one, so "card=none"
    /// or a second "track2=" passed in more overrides the card's own line. The request always asks
    /// for amount 150000, which comes back in tag 9F02 as the twelve digits 000000150000.
    /// </summary>
    private string ReadCard(string model, string[] card, string hsmMode, string flag = "1", string ppk = "#", params string[] more)
    {
        service.Pad(model);
        service.Sim(card.Concat(new[] { "pinpad=" + model }).Concat(more).ToArray());
        return service.Post("read_card_info", "{\"hsmMode\":\"" + hsmMode + "\",\"PPK\":\"" + ppk + "\",\"DPK\":\"#\",\"flag\":\"" + flag
            + "\",\"amt\":\"150000\",\"txnType\":\"01\",\"eMode\":\"051\"}");
    }

    /// <summary>
    /// Returns the card as one newline-joined string that callers split back into lines; the
    /// defaults give usage control FF00, country 0356 and expiry 301231 (YYMMDD).
    /// </summary>
    private static string ChipCard(string auc = "FF00", string country = "0356", string expiry = "301231")
    {
        return string.Join("\n", Chip.Concat(new[] { "tlv.9F07=" + auc, "tlv.5F28=" + country, "tlv.5F24=" + expiry }));
    }

    [Theory]
    [InlineData("PAX")]
    [InlineData("SUNYARD")]
    [InlineData("ICT220")]
    public void A_swiped_card_is_read_with_its_pan_masked_and_the_pin_block_entered(string model)
    {
        string[] fields = ReadCard(model, Swipe, "3").Split('|');
        // Under hsmMode 3 the PAN keeps its first six and last four digits, and the expiry is the
        // YYMM taken from track 2.
        Assert.Equal(new[] { "1", "GET", "411111XXXXXX1111", "3012" }, fields.Take(4));
        Assert.StartsWith("KUMAR/RAVI", fields[5]);
        Assert.Equal(Pin, fields[6]);
    }

    [Theory]
    [InlineData("PAX")]
    [InlineData("AF60S")]
    [InlineData("SUNYARD")]
    public void A_chip_card_is_read_with_its_tags_and_the_amount_of_the_request(string model)
    {
        string[] fields = ReadCard(model, ChipCard().Split('\n'), "1").Split('|');
        Assert.Equal(new[] { "1", "GET", "411111XXXXXX1111", "3012" }, fields.Take(4));
        Assert.Equal(Pin, fields[6]);
        // Tag 9F02 with length 06 carries the request's amount, so the amount reached the chip
        // read.
        Assert.Contains("9F0206000000150000", fields[8]);
        Assert.Contains("9F26081122334455667788", fields[8]);
        Assert.Equal("01", fields[10]);
    }

    /// <summary>
    /// Modes 0 and 2 leave the PAN clear and 1 and 3 mask it; track 2 goes out as text in mode 0,
    /// as the hex of its characters in modes 1 and 3, and in Base64 in mode 2.
    /// </summary>
    [Theory]
    [InlineData("0", "4111111111111111", "4111111111111111=30121010000000000000")]
    [InlineData("1", "411111XXXXXX1111", "343131313131313131313131313131313D3330313231303130303030303030303030303030")]
    [InlineData("2", "4111111111111111", "NDYyMIZnWIIhUSFtYVNeWX3oHAOcNHQcIUWeZWTjLBXhVFTyQJ==")]
    [InlineData("3", "411111XXXXXX1111", "343131313131313131313131313131313D3330313231303130303030303030303030303030")]
    public void The_hsm_mode_sets_how_the_pan_and_track_2_go_out(string hsmMode, string pan, string track2)
    {
        string[] fields = ReadCard("PAX", Swipe, hsmMode).Split('|');
        Assert.Equal(pan, fields[2]);
        Assert.Equal(track2, fields[4]);
    }

    [Theory]
    [InlineData("PAX")]
    [InlineData("ICT220")]
    public void A_pin_change_returns_the_old_and_confirmed_pin_blocks(string model)
    {
        // With flag 3 the pad is asked three times; fields 6 and 7 hold the first and second
        // blocks.
        string[] fields = ReadCard(model, Swipe, "0", "3").Split('|');
        Assert.Equal(new[] { Pin, NewPin }, fields.Skip(6).Take(2));
    }

    [Fact]
    public void A_serial_pad_reply_whose_lrc_does_not_match_is_refused()
    {
        // ICT models reach the serial pad over the pseudo-terminal that Pad configures; lrc=00
        // makes that pad's reply fail the check, giving -110.
        Assert.Equal("Error:-110", ReadCard("ICT220", Swipe, "0", "3", "#", "lrc=00"));
    }

    [Fact]
    public void No_card_presented_within_the_minute_times_out_with_106()
    {
        // card=none, listed after the Swipe lines, replaces card=swipe, so no card is ever
        // presented; the client's 120-second timeout leaves room for the wait.
        Assert.Equal("Error:-106", ReadCard("PAX", Swipe, "0", "0", "#", "card=none"));
    }

    [Theory]
    [InlineData("swipe", "track1=")]
    [InlineData("chip", "tlv.5F20=")]
    public void A_card_without_track_1_or_a_cardholder_name_is_not_read(string presented, string missing)
    {
        // Drops only the line with the named key and keeps the rest of the card as it was.
        string[] card = (presented == "swipe" ? Swipe : ChipCard().Split('\n')).Where(l => !l.StartsWith(missing)).ToArray();
        Assert.Equal("Error:-104", ReadCard("PAX", card, "0"));
    }

    /// <summary>
    /// Two blocks make the new PIN equal the old one (-107); with three blocks, the last differs
    /// from the second, so the confirmation does not match (-108).
    /// </summary>
    [Theory]
    [InlineData("PAX", Pin + "," + Pin, "Error:-107")]
    [InlineData("PAX", Pin + "," + NewPin + "," + Pin, "Error:-108")]
    [InlineData("ICT220", Pin + "," + Pin, "Error:-107")]
    [InlineData("ICT220", Pin + "," + NewPin + "," + Pin, "Error:-108")]
    public void A_new_pin_equal_to_the_old_or_a_confirm_pin_that_differs_is_refused(string model, string pins, string error)
    {
        Assert.Equal(error, ReadCard(model, Swipe.Where(l => !l.StartsWith("pin=")).ToArray(), "0", "3", "#", "pin=" + pins));
    }

    /// <summary>
    /// One key is too short and the other has the right length but a non-hex G; both give -110.
    /// </summary>
    [Theory]
    [InlineData("0123")]
    [InlineData("0123456789ABCDEF0123456789ABCDEG")]
    public void A_ppk_that_is_not_32_hex_characters_is_refused(string ppk)
    {
        Assert.Equal("Error:-110", ReadCard("PAX", Swipe, "0", "1", ppk));
    }

    /// <summary>
    /// The second value is the card's issuer country: AUC 0000 gives -241 for 0356 but -104 for
    /// 0840, and an empty AUC tag, read as zero bytes, gives -106 with flag 0.
    /// </summary>
    [Theory]
    [InlineData("0000", "0356", "1", "Error:-241")]
    [InlineData("0000", "0840", "1", "Error:-104")]
    [InlineData("", "0356", "0", "Error:-106")]
    public void The_application_usage_control_refuses_a_card_not_valid_for_cash_or_unreadable(string auc, string cardCountry, string flag, string error)
    {
        Assert.Equal(error, ReadCard("PAX", ChipCard(auc, cardCountry).Split('\n'), "0", flag));
    }

    [Theory]
    [InlineData("PAX", 48, "9F0902008C")]
    [InlineData("PAX", -72, "9F09020064")]
    [InlineData("AF60S", 0, "9F0902008C")]
    public void An_expired_card_sends_terminal_version_0064(string model, int months, string version)
    {
        // The expiry is the yyMM a number of months from now, written with day 28 into tag 5F24
        // and into the overriding track 2 so both agree; only the expired case expects 0064 in tag
        // 9F09.
        string expiry = DateTime.Now.AddMonths(months).ToString("yyMM");
        string[] fields = ReadCard(model, ChipCard(expiry: expiry + "28").Split('\n'), "0", "1", "#", "track2=4111111111111111=" + expiry + "1010000000000000").Split('|');
        Assert.Contains(version, fields[8]);
    }

    [Theory]
    [InlineData("PAX")]
    [InlineData("AF60S")]
    [InlineData("SUNYARD")]
    public void A_device_key_is_loaded(string model)
    {
        // Only the pinpad= line is written, because loading a key uses no card.
        service.Pad(model);
        service.Sim("pinpad=" + model);
        // A success answers "1", and the refusals below answer "0" rather than an error code.
        Assert.Equal("1", service.Post("load_device_key", "{\"index\":\"2\",\"key\":\"" + Key + "\"}"));
    }

    [Theory]
    [InlineData("AF60S", "2", "0123456789ABCDEF")]
    [InlineData("SUNYARD", "2", "0123456789ABCDEF")]
    [InlineData("SUNYARD", "5", Key)]
    public void A_key_that_is_not_32_characters_or_has_no_slot_is_not_loaded(string model, string index, string key)
    {
        service.Pad(model);
        service.Sim("pinpad=" + model);
        Assert.Equal("0", service.Post("load_device_key", "{\"index\":\"" + index + "\",\"key\":\"" + key + "\"}"));
    }

    [Fact]
    public void No_pinpad_configured_gives_100()
    {
        // Empty device and port leave no pad configured, giving -100; the port stays empty because
        // "" does not start with "ICT".
        service.Pad("", "");
        service.Sim(Swipe);
        Assert.Equal("Error:-100", service.Post("read_card_info", "{\"hsmMode\":\"0\",\"PPK\":\"#\",\"DPK\":\"#\",\"flag\":\"1\",\"amt\":\"1500\"}"));
    }
}
