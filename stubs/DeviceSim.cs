// Stand-in support: reads the device file named by PINPAD_SIM (key=value lines, '#' comments),
// which says what is connected and presented. Every stand-in reads it on each call, so editing
// the file changes the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal static class DeviceSim
{
    public static Dictionary<string, string> Read()
    {
        var values = new Dictionary<string, string>();
        string path = Environment.GetEnvironmentVariable("PINPAD_SIM");
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return values;
        }
        foreach (string line in File.ReadAllLines(path))
        {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#"))
            {
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
        return values;
    }

    public static string Get(string key)
    {
        string value;
        return Read().TryGetValue(key, out value) ? value : null;
    }

    public static byte[] Hex(string hex)
    {
        if (hex == null)
        {
            return null;
        }
        return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
    }

    public static string ToHex(byte[] bytes)
    {
        return BitConverter.ToString(bytes).Replace("-", "");
    }

    /// <summary>The card's EMV tags, from the tlv.TAG=VALUE lines, keyed by tag number.</summary>
    public static Dictionary<int, byte[]> CardTags()
    {
        return Read().Where(kv => kv.Key.StartsWith("tlv."))
                     .ToDictionary(kv => Convert.ToInt32(kv.Key.Substring(4), 16), kv => Hex(kv.Value));
    }

    /// <summary>The PIN blocks entered, in turn; the n-th request gets the n-th block.</summary>
    public static string PinBlock(int turn)
    {
        string[] blocks = (Get("pin") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        return blocks.Length == 0 ? "" : blocks[turn % blocks.Length].Trim();
    }

    /// <summary>Splits a run of BER-TLV tags ("9F0282") into tag numbers.</summary>
    public static List<int> ParseTags(string hex)
    {
        var tags = new List<int>();
        for (int i = 0; i + 2 <= hex.Length;)
        {
            int len = (Convert.ToByte(hex.Substring(i, 2), 16) & 0x1F) == 0x1F ? 4 : 2;
            tags.Add(Convert.ToInt32(hex.Substring(i, len), 16));
            i += len;
        }
        return tags;
    }

    /// <summary>Splits a run of TLVs ("9F0902006..") into tag numbers and values.</summary>
    public static Dictionary<int, byte[]> ParseTlv(string hex)
    {
        var tlv = new Dictionary<int, byte[]>();
        for (int i = 0; i + 4 <= hex.Length;)
        {
            int tagLen = (Convert.ToByte(hex.Substring(i, 2), 16) & 0x1F) == 0x1F ? 4 : 2;
            int tag = Convert.ToInt32(hex.Substring(i, tagLen), 16);
            int len = Convert.ToInt32(hex.Substring(i + tagLen, 2), 16);
            tlv[tag] = Hex(hex.Substring(i + tagLen + 2, len * 2));
            i += tagLen + 2 + len * 2;
        }
        return tlv;
    }
}
