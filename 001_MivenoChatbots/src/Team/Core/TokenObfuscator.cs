using System;
using System.Text;

namespace Miveno.Chatbots.Team.Core
{
    /// <summary>
    /// Reversible at-rest encoding for the stored kb_sk_ key:
    /// Base64(bytes XOR saltBytes-repeating). Round-trips exactly.
    /// Pure .NET, UnityEngine-free, unit-testable in the EditMode assembly.
    /// Obfuscation, not encryption: a determined reader can recover the key.
    /// </summary>
    public static class TokenObfuscator
    {
        const string Salt = "REPLACE_WITH_OBFUSCATION_SALT";

        /// <summary>Plaintext into Base64; empty/null in, empty out.</summary>
        public static string Encode(string plain)
        {
            if (string.IsNullOrEmpty(plain)) return "";
            // The bytes are Base64-encoded after the XOR so the result can be stored as a
            // PlayerPrefs string.
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(plain)));
        }

        /// <summary>
        /// Base64 into plaintext. A Base64 format fault yields "" (so the local
        /// HasToken gate skips the call) rather than a crash.
        /// </summary>
        public static string Decode(string stored)
        {
            if (string.IsNullOrEmpty(stored)) return "";
            try
            {
                // Only a FormatException is caught; stored bytes that are not valid UTF-8 are
                // decoded without throwing an error.
                return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(stored)));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        // XOR is its own inverse, so one pass both encodes and decodes.
        static byte[] Xor(byte[] data)
        {
            byte[] salt = Encoding.UTF8.GetBytes(Salt);
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // The salt repeats every salt-length bytes, so the same input always gives the
                // same output.
                result[i] = (byte)(data[i] ^ salt[i % salt.Length]);
            }
            return result;
        }
    }
}
