/*
 * Decrypts stored AES text and checks whether text parses as a number.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace EvroRix.MjLib
{
    public static class Crypto
    {
        // Base64 text of AES-128-CBC with PKCS7 padding; the key's UTF-8 bytes are both the key and the IV
        public static string DecryptAES128(string _sText, string _sKey)
        {
            // Null or empty input returns "" without reading the key.
            if (string.IsNullOrEmpty(_sText))
            {
                return string.Empty;
            }

            byte[] key = Encoding.UTF8.GetBytes(_sKey);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform dec = aes.CreateDecryptor(key, key))
            {
                // Invalid Base64 throws FormatException, and a wrong key usually fails the padding
                // check with CryptographicException; neither exception is caught here.
                byte[] data = Convert.FromBase64String(_sText);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }

    public static class DataVerify
    {
        public static bool IsNumeric(string _sText)
        {
            double result;
            // Invariant culture with NumberStyles.Float: "1e3" and " -1.5 " pass, while "1,000"
            // and null fail.
            return double.TryParse(_sText, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}
