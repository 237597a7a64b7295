/*
 * Holds a byte array that can be built from or printed as hexadecimal text, and XORs two such
 * values byte by byte.
 */
using System;
using System.Linq;

namespace PinpadServices.terminal_id
{
	class HexString
	{
		private byte[] _data;
        Logger log = new Logger();
		public HexString(byte[] data)
		{
			_data = data;
		}

		public HexString(string data)
		{
			// Odd-length text is rejected.
			if ((data.Length & 1) != 0)
			{
				throw new ArgumentException("Hex string must have an even number of digits.");
			}

		// Each pair of digits becomes one byte, so "0A1F" gives {0x0A, 0x1F}.
		_data = Enumerable.Range(0, data.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(data.Substring(x, 2), 16)).ToArray();
		}

		public override string ToString()
		{
			return BitConverter.ToString(_data).Replace("-", "");
		}

		/// <summary>
		/// For example, "0F00" ^ "FF" gives "F000": only index 0 is XORed, and 0x0F ^ 0xFF is 0xF0.
		/// </summary>
		public static HexString operator ^(HexString LHS, HexString RHS)
		{
			int longerLength = Math.Max(LHS._data.Length, RHS._data.Length);
			int shorterLength = Math.Min(LHS._data.Length, RHS._data.Length);

			byte[] data = new byte[longerLength];
			// The longer operand's trailing bytes are kept as they are.
			Array.Copy(LHS._data.Length > RHS._data.Length ? LHS._data : RHS._data, data, longerLength);

			for (var i = 0; i < shorterLength; i++)
			{
				data[i] = (byte)(LHS._data[i] ^ RHS._data[i]);
			}

			return new HexString(data);
		}
	}
}
