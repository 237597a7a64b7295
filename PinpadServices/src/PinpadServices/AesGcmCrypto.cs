using System;
using System.Linq;
using System.Text;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.Security.Cryptography;
using System.Diagnostics;

namespace PinpadServices
{
    public static class AesGcmCrypto
    {
        public static class AesGcmBouncyCastle
        {
            public const int IvLength = 12;          // 96-bit nonce (GCM’s recommended size)
            public const int TagLengthBits = 128;    // 16-byte authentication tag

            public const string DefaultKeyBase64 = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";

            /// <summary>
            /// Encrypt plaintext using AES-GCM, returning iv + ciphertext + tag in one byte[].
            /// </summary>
            public static byte[] Encrypt(string keyInput, byte[] iv, byte[] plaintext)
            {
                // 1. Parse key from hex or base64
                byte[] key = ParseKey(keyInput);
                // A fresh random nonce replaces the iv argument on every call, so whatever the
                // caller passes is ignored; the nonce travels at the front of the result instead.
                iv = GenerateRandomIv();

                // 2. Initialize GCM with AES
                var gcm = new GcmBlockCipher(new AesEngine());
                // The key must be 16, 24 or 32 bytes once parsed, or initialisation throws. For
                // example, 64 hex characters give a 32-byte key.
                var aeadParams = new AeadParameters(
                    new KeyParameter(key),
                    TagLengthBits,
                    iv
                );
                gcm.Init(forEncryption: true, parameters: aeadParams);

                // 3. Process the input
                //    GcmBlockCipher does a single ProcessBytes call,
                //    then DoFinal to get ciphertext + tag in one buffer
                byte[] output = new byte[gcm.GetOutputSize(plaintext.Length)];
                // For a 5-byte plaintext, GetOutputSize returns 5 + 16 = 21, and DoFinal writes
                // the 16-byte tag after the ciphertext.
                int len = gcm.ProcessBytes(plaintext, 0, plaintext.Length, output, 0);
                gcm.DoFinal(output, len);

                // 4. Prepend IV to output
                //    We want final array = IV + (cipherText + tag).
                byte[] combined = new byte[iv.Length + output.Length];
                // The layout is nonce, then ciphertext, then tag. With a 5-byte plaintext that
                // makes 12 + 5 + 16 = 33 bytes, and Decrypt relies on exactly this order.
                Buffer.BlockCopy(iv, 0, combined, 0, iv.Length);
                Buffer.BlockCopy(output, 0, combined, iv.Length, output.Length);

                return combined;
            }

            /// <summary>
            /// Decrypt AES-GCM data that was produced by Encrypt().
            /// Expects [12-byte IV] + [ciphertext + 16-byte tag] in one combined array.
            /// </summary>
            public static byte[] Decrypt(string keyInput, byte[] iv, byte[] cipherAndTag)
            {

                // 1. Extract the IV
                iv = cipherAndTag.Take(IvLength).ToArray();
                // 2. Extract the actual cipher+tag
                byte[] cipherBlock = cipherAndTag.Skip(IvLength).ToArray();

                // 3. Convert key from hex/base64
                byte[] key = ParseKey(keyInput);

                // 4. Initialize GCM in decrypt mode
                var gcm = new GcmBlockCipher(new AesEngine());
                var aeadParams = new AeadParameters(
                    new KeyParameter(key),
                    TagLengthBits,
                    iv
                );
                gcm.Init(forEncryption: false, parameters: aeadParams);

                // 5. Process and finalize
                //    GCM in BouncyCastle automatically verifies the tag at DoFinal
                byte[] output = new byte[gcm.GetOutputSize(cipherBlock.Length)];
                int len = gcm.ProcessBytes(cipherBlock, 0, cipherBlock.Length, output, 0);
                // DoFinal checks the tag and throws InvalidCipherTextException on a wrong key,
                // nonce or altered data, so no partial plaintext is returned.
                len += gcm.DoFinal(output, len);

                // Trim the output to the exact length
                byte[] plaintext = new byte[len];
                Buffer.BlockCopy(output, 0, plaintext, 0, len);

                return plaintext;
            }

            /// <summary>
            /// Helper to generate a random 12-byte IV.
            /// </summary>
            public static byte[] GenerateRandomIv()
            {
                byte[] iv = new byte[IvLength];
                // A cryptographic generator is used because a repeated nonce under the same key
                // breaks GCM.
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(iv);
                }
                return iv;
            }

            private static byte[] ParseKey(string input)
            {
                if (string.IsNullOrWhiteSpace(input))
                    throw new ArgumentException("Key is empty");

                // If it’s all hex digits, do a hex parse,
                // otherwise assume base64
                input = input.Trim();
                // Any input made only of hex digits is read as hex, even if it would also be valid
                // base64. Whitespace is trimmed first.
                if (input.All(Uri.IsHexDigit))
                {
                    // e.g. "0123ABCD..."
                    return Enumerable.Range(0, input.Length / 2)
                                     .Select(i => byte.Parse(input.Substring(i * 2, 2),
                                       System.Globalization.NumberStyles.HexNumber,
                                       System.Globalization.CultureInfo.InvariantCulture))
                                     .ToArray();
                }
                else
                {
                    // assume base64
                    return Convert.FromBase64String(input);
                }
            }
        }
    }
}
