/*
 * Starts the service under mono with an LD_PRELOAD library, along with three python3 helpers. The
 * helpers are a serial pad on a pseudo-terminal path, an update pad that saves what it receives
 * and a version server on port 8734, and everything runs in a fresh copy of the kiosk folder
 * pointed at one PINPAD_SIM file. The constructor starts the helpers before the service and waits
 * for a first output line from each. Tests then drive the service through Post, change Config.xml
 * through Pad, rewrite the device file through Sim and read prints back through Printed. Test
 * parallelization is off because every test shares this process, device file and configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the service as the README does, in a copy of the kiosk folder, with the serial pad
/// stand-in on a pseudo-terminal; each test then sets Config.xml's pad and the PINPAD_SIM file.
/// </summary>
public sealed class ServiceFixture : IDisposable
{
    public const string Url = "http://localhost:8733/PinpadService.svc/";
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "pinpad-tests-" + Guid.NewGuid().ToString("N"));
    public string SimFile => Path.Combine(Folder, "pinpad-sim.txt");
    public string PrintedFile => Path.Combine(Folder, "printed.txt");
    public string SerialPort => Path.Combine(Folder, "ttyPINPAD");
    public string UpdatePort => Path.Combine(Folder, "ttyUPDATE");
    public string ReceivedFile => Path.Combine(Folder, "received.bin");
    public string ServedFolder => Path.Combine(Folder, "served");
    /// <summary>
    /// Where backslash is not a path separator, as on Linux, Path.Combine keeps the whole verbatim
    /// string, doubled backslashes included, as one entry name under Folder.
    /// </summary>
    private string ConfigFile => Path.Combine(Folder, @"C:\\OBDAVIOKioskPinpad\\config\\Config.xml");
    private readonly Process service, serialPad, updatePad, versionServer;
    /// <summary>
    /// One client serves all posts, and its 120-second timeout outlasts long waits such as the
    /// card-presentation timeout.
    /// </summary>
    private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };

    public ServiceFixture()
    {
        string bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        // BaseDirectory ends in '/', which is trimmed so GetDirectoryName yields the parent. For a
        // bin of R/x/bin/Debug/net48 this gives root R and exeDir
        // R/PinpadServices/bin/Debug/net48.
        string root = Path.GetFullPath(Path.Combine(bin, "../../../.."));
        string exeDir = Path.Combine(root, "PinpadServices/bin", Path.GetFileName(Path.GetDirectoryName(bin)), "net48");
        CopyFolder(Path.Combine(root, "kiosk"), Folder);
        // Creates the device file empty before any process starts.
        File.WriteAllText(SimFile, "");
        Directory.CreateDirectory(ServedFolder);
        serialPad = Start("python3", Path.Combine(root, "stubs/serial_pad.py") + " " + SerialPort, null);
        updatePad = Start("python3", Path.Combine(root, "stubs/update_pad.py") + " " + UpdatePort + " " + ReceivedFile, null);
        versionServer = Start("python3", Path.Combine(root, "stubs/version_server.py") + " 8734 " + ServedFolder, null);
        service = Start("mono", Path.Combine(exeDir, "PinpadServices.exe"), Path.Combine(exeDir, "libttysignals.so"));
    }

    private Process Start(string program, string arguments, string preload)
    {
        var start = new ProcessStartInfo(program, arguments) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true };
        start.EnvironmentVariables["PINPAD_SIM"] = SimFile;
        if (preload != null)
        {
            start.EnvironmentVariables["LD_PRELOAD"] = preload;
        }
        Process process = Process.Start(start);
        // Blocks until the process writes its first line, so each process has printed once before
        // the next starts; a process that never prints hangs the constructor.
        process.StandardOutput.ReadLine();
        return process;
    }

    private static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
        foreach (string folder in Directory.GetDirectories(from))
        {
            CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }

    /// <summary>Posts a body to a route and returns the string inside the reply's XML.</summary>
    public string Post(string route, string body)
    {
        // Blocks on the async calls and does not check the status code; the body must parse as
        // XML, and its concatenated text is returned.
        HttpResponseMessage reply = http.PostAsync(Url + route, new StringContent(body, Encoding.UTF8, "application/json")).Result;
        return XElement.Parse(reply.Content.ReadAsStringAsync().Result).Value;
    }

    /// <summary>Sets the pad of Config.xml's PINPAD component.</summary>
    public void Pad(string device, string port = "COM3")
    {
        XDocument config;
        using (Stream file = File.OpenRead(ConfigFile))
        {
            config = XDocument.Load(file);
        }
        // First throws if Config.xml has no PINPAD component.
        XElement pinpad = config.Root.Elements("component").First(c => (string)c.Attribute("ID") == "PINPAD").Element("properties");
        pinpad.Element("device").Value = device;
        // ICT pads use the serial pad's pseudo-terminal, and others get the given port, COM3 by
        // default.
        pinpad.Element("port").Value = device.StartsWith("ICT") ? SerialPort : port;
        File.WriteAllText(ConfigFile, config.ToString());
    }

    /// <summary>Writes the PINPAD_SIM device file; the printer prints into PrintedFile.</summary>
    public void Sim(params string[] lines)
    {
        // Adds printer.out on every write so the printer always prints into PrintedFile; deleting
        // that file keeps Printed empty until something prints.
        File.WriteAllLines(SimFile, lines.Concat(new[] { "printer.out=" + PrintedFile }));
        File.Delete(PrintedFile);
    }

    public string[] Printed()
    {
        // Splits on CRLF, so text ending in CRLF yields a trailing empty entry; with no file the
        // result is an empty array.
        return File.Exists(PrintedFile) ? File.ReadAllText(PrintedFile).Split(new[] { "\r\n" }, StringSplitOptions.None) : new string[0];
    }

    /// <summary>A passbook file as the host sends it: AES-256-CBC under a zero IV, in Base64.</summary>
    public static string Passbook(string key, params string[] lines)
    {
        using (Aes aes = Aes.Create())
        {
            // The first 64 hex characters become the 32-byte key, and a shorter key makes
            // Substring throw; Aes defaults to CBC with PKCS7 padding.
            aes.Key = Enumerable.Range(0, 32).Select(i => Convert.ToByte(key.Substring(i * 2, 2), 16)).ToArray();
            aes.IV = new byte[16];
            byte[] plain = Encoding.ASCII.GetBytes(string.Join("\r\n", lines));
            return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
        }
    }

    public void Dispose()
    {
        service.Kill();
        serialPad.Kill();
        updatePad.Kill();
        versionServer.Kill();
        Directory.Delete(Folder, true);
    }
}

/// <summary>
/// Binds the fixture to the "service" collection, so both test classes share one instance for the
/// whole run.
/// </summary>
[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
