/*
 * Tests update_peri_app for each pad family by checking which package bytes reach the simulated
 * pad's received file. Verifone pads take a package from the local patch folder and prefer a newer
 * patch to the default. Ingenico pads take one from the served folder. A bad version or a silent
 * port must give False.
 */
using System.IO;
using Xunit;

[Collection("service")]
public class UpdateTests
{
    private const string VerifonePatch = @"c:\OBDAVIOKioskPinpad\versionupdater\verifone\patch";
    private readonly ServiceFixture service;

    public UpdateTests(ServiceFixture service)
    {
        this.service = service;
    }

    /// <summary>
    /// Deletes the received file first, so a file left by an earlier test can't pass the content
    /// checks or break the check that nothing was sent.
    /// </summary>
    private string Update(string devName, string version, string port)
    {
        File.Delete(service.ReceivedFile);
        return service.Post("update_peri_app", "{\"devName\":\"" + devName + "\",\"VersionNo\":\"" + version + "\",\"portNo\":\"" + port + "\"}");
    }

    [Fact]
    public void A_verifone_pad_gets_the_default_package()
    {
        Assert.Equal("True", Update("VX520", "2.0.0", service.UpdatePort));
        Assert.Equal(File.ReadAllBytes(Path.Combine(service.Folder, VerifonePatch + @"\rupaypinpad_v2.0.0.zip")), File.ReadAllBytes(service.ReceivedFile));
    }

    [Fact]
    public void A_patch_newer_than_the_pad_is_chosen_over_the_default_package()
    {
        string patch = Path.Combine(service.Folder, VerifonePatch, "rupaypinpad_v2.1.0.zip");
        // 2.1.0 is newer than the pad's 2.0.0, so this patch must be sent. The finally block
        // removes it so that other tests see only the default package.
        File.WriteAllText(patch, "patch 2.1.0");
        try
        {
            Assert.Equal("True", Update("VX805", "2.0.0", service.UpdatePort));
            Assert.Equal("patch 2.1.0", File.ReadAllText(service.ReceivedFile));
        }
        finally
        {
            File.Delete(patch);
        }
    }

    [Fact]
    public void An_ingenico_pad_gets_the_package_downloaded_from_the_version_server()
    {
        File.WriteAllText(Path.Combine(service.ServedFolder, "rupaypinpad_v3.0.0.agn"), "ingenico 3.0.0");
        Assert.Equal("True", Update("INGENICO_ICT250", "3.0.0", service.UpdatePort));
        Assert.Equal("ingenico 3.0.0", File.ReadAllText(service.ReceivedFile));
    }

    [Theory]
    [InlineData("INGENICO", "../../3.0.0", "ttyUPDATE")]
    [InlineData("VX520", "2.0.0", "ttyNONE")]
    public void A_version_with_a_path_in_it_or_a_pad_that_does_not_answer_gives_false(string devName, string version, string port)
    {
        // The first case has a relative path in its version, and ttyNONE is a port where nothing
        // answers; neither may send a file.
        Assert.Equal("False", Update(devName, version, Path.Combine(service.Folder, port)));
        Assert.False(File.Exists(service.ReceivedFile));
    }
}
