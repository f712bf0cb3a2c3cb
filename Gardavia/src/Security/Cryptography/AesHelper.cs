/*
 * Encrypts and decrypts files and strings with AES. Each public method creates its own Aes
 * instance, sets the cipher and padding modes, runs the caller's key and IV through FormatKey and
 * FormatIV, and hands the configured instance to SymmetricAlgorithmHelper, which does the actual
 * work. No state is kept between calls. The string-key overloads first turn the key and IV strings
 * into bytes, UTF-16 by default, and then call the byte-array overloads.
 */
using System.Text;
using System.Security.Cryptography;

namespace Gardavia.Security.Cryptography
{
    /// <summary>
    /// 用 Aes 类实现
    /// </summary>
    public class AesHelper
    {
        /// <summary>
        /// 格式化Key
        /// </summary>
        /// <param name="aesKey"></param>
        /// <returns></returns>
        public static byte[] FormatKey(byte[] aesKey)
        {
            using Aes aes = Aes.Create();
            // A fresh Aes instance is made only to read its default KeySize, which is in bits (256
            // for Aes.Create()). That value is passed along with the key to
            // SymmetricAlgorithmHelper.FormatKey.
            return SymmetricAlgorithmHelper.FormatKey(aesKey, aes.KeySize);
        }

        /// <summary>
        /// 格式化IV
        /// </summary>
        /// <param name="aesIV"></param>
        /// <returns></returns>
        public static byte[] FormatIV(byte[] aesIV)
        {
            using Aes aes = Aes.Create();
            // The IV goes through the same FormatKey routine, but sized to BlockSize, which is 128
            // bits for AES, because the Aes.IV setter takes exactly one block of 16 bytes.
            return SymmetricAlgorithmHelper.FormatKey(aesIV, aes.BlockSize);
        }

        /// <summary>
        /// Aes加密文件
        /// </summary>
        /// <param name="inName">被加密文件全名</param>
        /// <param name="outName">加密后文件全名</param>
        /// <param name="Key">密钥</param>
        /// <param name="IV">IV</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">补码模式，默认PKCS7</param>
        public static void EncryptFile(string inName, string outName, byte[] Key, byte[] IV, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            using Aes aes = Aes.Create();
            aes.Mode = cipherMode;
            aes.Padding = paddingMode;
            // The key is formatted before the property is set because the Aes.Key setter throws
            // CryptographicException for any length other than 16, 24 or 32 bytes.
            aes.Key = FormatKey(Key);
            aes.IV = FormatIV(IV);
            // The Aes instance is disposed when this method returns, so SymmetricAlgorithmHelper
            // must finish using it within this call.
            SymmetricAlgorithmHelper.EncryptFile(inName, outName, aes);
        }

        /// <summary>
        /// Aes解密文件
        /// </summary>
        /// <param name="inName">被解密文件全名</param>
        /// <param name="outName">解密后文件全名</param>
        /// <param name="Key">密钥</param>
        /// <param name="IV">IV</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">补码模式，默认PKCS7</param>
        public static void DecryptFile(string inName, string outName, byte[] Key, byte[] IV, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            using Aes aes = Aes.Create();
            aes.Mode = cipherMode;
            aes.Padding = paddingMode;
            aes.Key = FormatKey(Key);
            aes.IV = FormatIV(IV);
            // Decryption only recovers the plaintext when the key, IV, mode and padding all match
            // those used to encrypt the file.
            SymmetricAlgorithmHelper.DecryptFile(inName, outName, aes);
        }

        /// <summary>
        /// Aes加密字符串
        /// </summary>
        /// <param name="PlainText">明文字符串</param>
        /// <param name="Key">密钥</param>
        /// <param name="IV">IV</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">补码模式，默认PKCS7</param>
        /// <returns>密文</returns>
        public static string EncryptString(string PlainText, byte[] Key, byte[] IV, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            using Aes aes = Aes.Create();
            aes.Mode = cipherMode;
            aes.Padding = paddingMode;
            aes.Key = FormatKey(Key);
            aes.IV = FormatIV(IV);
            return SymmetricAlgorithmHelper.EncryptString(PlainText, aes);
        }


        /// <summary>
        /// Aes解密字符串
        /// </summary>
        /// <param name="CypherText">密文</param>
        /// <param name="Key">密钥</param>
        /// <param name="IV">IV</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">补码模式，默认PKCS7</param>
        /// <returns>明文</returns>
        public static string DecryptString(string CypherText, byte[] Key, byte[] IV, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            using Aes aes = Aes.Create();
            aes.Mode = cipherMode;
            aes.Padding = paddingMode;
            aes.Key = FormatKey(Key);
            aes.IV = FormatIV(IV);
            return SymmetricAlgorithmHelper.DecryptString(CypherText, aes);
        }


        /// <summary>
        /// Aes加密字符串
        /// </summary>
        /// <param name="PlainText">明文字符串</param>
        /// <param name="Key">密钥</param>
        /// <param name="IV">IV</param>
        /// <param name="textEncoding">Key编码</param>
        /// <param name="ivEncoding">IV编码</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">补码模式，默认PKCS7</param>
        /// <returns>密文</returns>
        public static string EncryptString(string PlainText, string Key, string IV, Encoding textEncoding = null, Encoding ivEncoding = null, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            // Null encodings default to Encoding.Unicode, which is UTF-16 little-endian at two
            // bytes per character. A 16-character key becomes 32 bytes, matching the 256-bit
            // default KeySize, and an 8-character IV becomes the 16 bytes of one AES block.
            if (textEncoding == null) textEncoding = Encoding.Unicode;
            if (ivEncoding == null) ivEncoding = Encoding.Unicode;
            // A null or empty key or IV skips encryption entirely and returns string.Empty;
            // PlainText itself is not checked here.
            if (!string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(IV))
            {
                // textEncoding is applied to Key only; how PlainText becomes bytes is left to
                // SymmetricAlgorithmHelper.
                byte[] k = textEncoding.GetBytes(Key);
                byte[] v = ivEncoding.GetBytes(IV);
                return EncryptString(PlainText, k, v, cipherMode, paddingMode);
            }
            return string.Empty;
        }


        /// <summary>
        /// Aes解密字符串
        /// </summary>
        /// <param name="CypherText">密文</param>
        /// <param name="Key">密钥</param>
        /// <param name="IV">IV</param>
        /// <param name="keyEncoding">Key编码</param>
        /// <param name="ivEncoding">IV编码</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">补码模式，默认PKCS7</param>
        /// <returns>明文</returns>
        public static string DecryptString(string CypherText, string Key, string IV, Encoding keyEncoding = null, Encoding ivEncoding = null, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            if (keyEncoding == null) keyEncoding = Encoding.Unicode;
            if (ivEncoding == null) ivEncoding = Encoding.Unicode;
            // This is the same guard as in EncryptString: a missing key or IV returns string.Empty
            // instead of plaintext. The encodings must match those used when encrypting, or the
            // derived key bytes differ.
            if (!string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(IV))
            {
                byte[] k = keyEncoding.GetBytes(Key);
                byte[] v = ivEncoding.GetBytes(IV);
                return DecryptString(CypherText, k, v, cipherMode, paddingMode);
            }
            return string.Empty;
        }

    }

}
