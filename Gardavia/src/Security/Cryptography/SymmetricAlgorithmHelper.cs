/*
 * Runs a caller-supplied SymmetricAlgorithm over files and strings, using whatever key and IV it
 * holds. Each call creates its own encryptor or decryptor, so decryption only succeeds if the
 * algorithm passed then has the same key and IV as at encryption. FormatKey sizes a raw key to an
 * algorithm's key length before it is assigned.
 */
using System.Text;
using System.Security.Cryptography;

namespace Gardavia.Security.Cryptography
{
    /// <summary>
    /// 对称加密算法(SymmetricAlgorithm)的通用实现
    /// </summary>
    public class SymmetricAlgorithmHelper
    {
        /// <summary>
        /// 格式化Key: 截取或补零到 sizeInBits/8 字节
        /// </summary>
        public static byte[] FormatKey(byte[] key, int sizeInBits)
        {
            // For sizeInBits 128 the result is 16 bytes: a 10-byte key is copied and followed by 6
            // zero bytes, while a 20-byte key keeps only its first 16.
            byte[] rtn = new byte[sizeInBits / 8];
            Array.Copy(key, rtn, Math.Min(key.Length, rtn.Length));
            return rtn;
        }

        /// <summary>
        /// 加密文件
        /// </summary>
        public static void EncryptFile(string inName, string outName, SymmetricAlgorithm algorithm)
        {
            using var fin = File.OpenRead(inName);
            using var fout = new FileStream(outName, FileMode.Create, FileAccess.Write);
            // The using declarations dispose in reverse order, so cs is disposed first and writes
            // the final padded block into fout before fout closes.
            using var cs = new CryptoStream(fout, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
            fin.CopyTo(cs);
        }

        /// <summary>
        /// 解密文件
        /// </summary>
        public static void DecryptFile(string inName, string outName, SymmetricAlgorithm algorithm)
        {
            using var fin = File.OpenRead(inName);
            using var fout = new FileStream(outName, FileMode.Create, FileAccess.Write);
            // In read mode the CryptoStream pulls ciphertext from fin and decrypts it as CopyTo
            // reads, so plain bytes flow into fout.
            using var cs = new CryptoStream(fin, algorithm.CreateDecryptor(), CryptoStreamMode.Read);
            cs.CopyTo(fout);
        }

        /// <summary>
        /// 加密字符串(Unicode文本, 返回Base64密文)
        /// </summary>
        public static string EncryptString(string PlainText, SymmetricAlgorithm algorithm)
        {
            // Encoding.Unicode is UTF-16 little-endian, so "ab" becomes 4 bytes; DecryptString
            // decodes with the same encoding.
            byte[] inputBytes = Encoding.Unicode.GetBytes(PlainText);
            using var encryptor = algorithm.CreateEncryptor();
            // TransformFinalBlock takes the whole input in one call and adds the padding, so no
            // stream is needed for in-memory text.
            return Convert.ToBase64String(encryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length));
        }

        /// <summary>
        /// 解密字符串(Base64密文, 返回Unicode文本)
        /// </summary>
        public static string DecryptString(string CypherText, SymmetricAlgorithm algorithm)
        {
            byte[] encryptedBytes = Convert.FromBase64String(CypherText);
            using var decryptor = algorithm.CreateDecryptor();
            return Encoding.Unicode.GetString(decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length));
        }
    }
}
