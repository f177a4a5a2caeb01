/*
 * Reversible string encryption using TripleDES with a fixed Key and IV and Base64 output. Encrypt
 * and Decrypt use the same key material, so each reverses the other. EncryptionUtil wraps them so
 * that text which is not Base64 or does not decrypt comes back unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace calrivan.tools
{
    /// <summary>
    /// 可逆加密（密码、登录Cookie、许可信息）：3DES，结果为Base64
    /// </summary>
    public static class Encryption
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("calrivan.tools.Encrypt24");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("hg201605");

        public static string Encrypt(string text)
        {
            // Null and empty strings pass through unchanged in both directions.
            if (string.IsNullOrEmpty(text))
                return text;
            using (var des = TripleDES.Create())
            using (ICryptoTransform encryptor = des.CreateEncryptor(Key, IV))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                // The UTF-8 bytes are encrypted in one final block call, with the cipher's default
                // padding, then Base64-encoded.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            using (var des = TripleDES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(Key, IV))
            {
                // Throws FormatException when the input is not Base64.
                byte[] data = Convert.FromBase64String(text);
                // Throws CryptographicException when the bytes were not produced with this key,
                // for example on a padding mismatch.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }

    /// <summary>
    /// 试题内容的加密与解密，未加密的内容原样返回
    /// </summary>
    public static class EncryptionUtil
    {
        public static string Encrypto(string text)
        {
            return Encryption.Encrypt(text);
        }

        public static string Decrypto(string text)
        {
            try
            {
                // Content that is still plain text makes Decrypt throw one of the two exceptions
                // below, so it is returned as is.
                return Encryption.Decrypt(text);
            }
            catch (FormatException)
            {
                return text;
            }
            catch (CryptographicException)
            {
                return text;
            }
        }
    }
}
