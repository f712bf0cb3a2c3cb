/*
 * Computes an HMAC-SHA1 of a string and converts the hash with Cast.BytesToHexString. The two
 * overloads differ only in the key: one encodes a string key like the text (UTF-16 by default),
 * the other takes raw key bytes.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Gardavia.Security.Cryptography;

public class HMACSHA1Helper
{
	public static string EncryptString( string text, string key, Encoding? textEncoding = null, Encoding ? keyEncoding = null )
	{
		textEncoding ??= Encoding.Unicode;
		keyEncoding ??= Encoding.Unicode;

		byte [] inputBytes = textEncoding.GetBytes(text);
		byte [] keyBytes = keyEncoding.GetBytes(key);
		HMACSHA1 hmacsha1 = new HMACSHA1(keyBytes);

		// Writing through a CryptoStream into Stream.Null feeds the bytes to the HMAC and discards
		// the output; Close finalizes the transform, and Hash is filled only after that.
		CryptoStream cs = new CryptoStream(Stream.Null, hmacsha1, CryptoStreamMode.Write);
		cs.Write(inputBytes, 0, inputBytes.Length);
		cs.Close();

		return Cast.BytesToHexString(hmacsha1.Hash);
	}

	public static string EncryptString( string text, byte [] key, Encoding? textEncoding = null )
	{
		textEncoding ??= Encoding.Unicode;

		byte [] inputBytes = textEncoding.GetBytes(text);
		HMACSHA1 hmacsha1 = new HMACSHA1(key);

		CryptoStream cs = new CryptoStream(Stream.Null, hmacsha1, CryptoStreamMode.Write);
		cs.Write(inputBytes, 0, inputBytes.Length);
		cs.Close();

		return Cast.BytesToHexString(hmacsha1.Hash);
	}
}
