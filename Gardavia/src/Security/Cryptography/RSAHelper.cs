/*
 * Wraps RSA for keys in .NET XML form: creating keys, deriving the public part, encrypting strings
 * (as Base64) and files block by block, and signing or verifying strings with SHA1 under PKCS#1.
 * Every method builds a fresh RSA object from the XML it receives, so no key state carries over
 * between calls. Encryption defaults to OAEP SHA-256 and text to UTF-16; the matching decrypt or
 * verify call must use the same padding and encoding.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Gardavia.Security.Cryptography;

public class RSAHelper
{
	public static int FileReadStep { get; } = 4 * 1024 * 1024;

	public static string CreateKey( bool ContainsPKey )
	{
		RSA rsa = RSA.Create();
		return rsa.ToXmlString(ContainsPKey);
	}

	/// <summary>
	/// Rebuilds XML from only the public modulus and exponent, so the result can be passed back to
	/// these methods as a public key.
	/// </summary>
	public static string GetPubKey( string PriKey )
	{
		RSA rsa = RSA.Create();
		rsa.FromXmlString(PriKey);
		RSAParameters oRsaParam = rsa.ExportParameters(false);
		StringBuilder sb = new StringBuilder();
		sb.Append("<RSAKeyValue>");
		sb.Append("<Modulus>");
		sb.Append(Convert.ToBase64String(oRsaParam.Modulus));
		sb.Append("</Modulus>");
		sb.Append("<Exponent>");
		sb.Append(Convert.ToBase64String(oRsaParam.Exponent));
		sb.Append("</Exponent>");
		sb.Append("</RSAKeyValue>");
		return sb.ToString();
	}

	public static void EncryptFile( string inName, string outName, string xmlString, RSAEncryptionPadding? rsaPadding = null )
	{
		rsaPadding ??= RSAEncryptionPadding.OaepSHA256;

		RSA rsa = RSA.Create();
		rsa.FromXmlString(xmlString);

		using FileStream inputFile = new FileStream(inName, FileMode.Open, FileAccess.Read);
		using (FileStream outputFile = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write))
		{
			// OpenOrCreate keeps an existing file's bytes, so truncating stops stale data from
			// trailing the new output.
			outputFile.SetLength(0);
			// 每块明文不超过填充方式允许的长度: PKCS1 为 k-11, OAEP 为 k-2*hLen-2
			int bufferSize = rsa.KeySize / 8 - (rsaPadding.Mode == RSAEncryptionPaddingMode.Pkcs1 ? 11 : 2 * CryptographicOperations.HashData(rsaPadding.OaepHashAlgorithm, []).Length + 2);
			// With a 2048-bit key and OAEP SHA-256, hashing empty input gives hLen 32, so each
			// block holds 256 - 66 = 190 bytes; with PKCS1 it holds 245.
			long writeFileSize = 0;
			int readFileLength;
			byte [] buffer = new byte [bufferSize];

			// Each pass encrypts one block into key-length ciphertext; the last block may be
			// shorter and is sliced to the bytes actually read.
			while (writeFileSize < inputFile.Length)
			{
				readFileLength = inputFile.Read(buffer, 0, bufferSize);
				byte [] encrypted = rsa.Encrypt(buffer [..readFileLength], rsaPadding);
				outputFile.Write(encrypted, 0, encrypted.Length);
				writeFileSize = writeFileSize + readFileLength;
			}
			inputFile.Close();
		}
	}

	public static void DecryptFile( string inName, string outName, string xmlString, RSAEncryptionPadding? rsaPadding = null )
	{
		rsaPadding ??= RSAEncryptionPadding.OaepSHA256;

		RSA rsa = RSA.Create();
		rsa.FromXmlString(xmlString);

		using FileStream inputFile = new FileStream(inName, FileMode.Open, FileAccess.Read);
		using (FileStream outputFile = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write))
		{
			outputFile.SetLength(0);
			// 每次解密一个密钥长度的密文块
			int bufferSize = rsa.KeySize / 8;
			long writeFileSize = 0;
			int readFileLength;
			byte [] buffer = new byte [bufferSize];
			byte [] outBuffer;
			// Each read is expected to fill one whole key-length block, as EncryptFile writes
			// them, and each block yields one plaintext chunk.
			while (writeFileSize < inputFile.Length)
			{
				readFileLength = inputFile.Read(buffer, 0, bufferSize);
				outBuffer = rsa.Decrypt(buffer, rsaPadding);
				outputFile.Write(outBuffer, 0, outBuffer.Length);
				writeFileSize = writeFileSize + readFileLength;
			}
			inputFile.Close();
		}
	}

	public static string EncryptString( string PlainText, string xmlString, Encoding? textEncoding = null, RSAEncryptionPadding? rsaPadding = null )
	{
		textEncoding ??= Encoding.Unicode;
		rsaPadding ??= RSAEncryptionPadding.OaepSHA256;

		RSA rsa = RSA.Create();
		rsa.FromXmlString(xmlString);
		// Null or empty text returns an empty string; otherwise the text must fit one block, e.g.
		// 95 UTF-16 characters for 2048-bit OAEP SHA-256.
		if (!string.IsNullOrEmpty(PlainText))
		{
			byte [] inputBytes = textEncoding.GetBytes(PlainText);
			byte [] encryptedBytes = rsa.Encrypt(inputBytes, rsaPadding);
			return Convert.ToBase64String(encryptedBytes);
		}
		else
			return string.Empty;
	}

	public static string DecryptString( string CypherText, string xmlString, Encoding? textEncoding = null, RSAEncryptionPadding? rsaPadding = null )
	{
		textEncoding ??= Encoding.Unicode;
		rsaPadding ??= RSAEncryptionPadding.OaepSHA256;

		RSA rsa = RSA.Create();
		rsa.FromXmlString(xmlString);
		if (!string.IsNullOrEmpty(CypherText))
		{
			byte [] encryptedBytes = Convert.FromBase64String(CypherText);
			byte [] decryptedBytes = rsa.Decrypt(encryptedBytes, rsaPadding);
			return textEncoding.GetString(decryptedBytes);
		}
		else
			return string.Empty;
	}

	public static string SignString( string PlainText, string xmlString, Encoding? textEncoding = null )
	{
		textEncoding ??= Encoding.Unicode;

		RSA rsa = RSA.Create();
		rsa.FromXmlString(xmlString);
		// Signing needs the private parameters in xmlString; the formatter pads a precomputed SHA1
		// digest with PKCS#1 v1.5.
		RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(rsa);
		formatter.SetHashAlgorithm("SHA1");
		byte [] inputBytes = textEncoding.GetBytes(PlainText);

		byte [] hashBytes = SHA1.HashData(inputBytes);
		byte [] signatureBytes = formatter.CreateSignature(hashBytes);
		return Convert.ToBase64String(signatureBytes);
	}

	public static bool VerifyString( string CypherText, string xmlString, string PlainText, Encoding? textEncoding = null )
	{
		textEncoding ??= Encoding.Unicode;

		RSA rsa = RSA.Create();
		rsa.FromXmlString(xmlString);
		RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(rsa);
		deformatter.SetHashAlgorithm("SHA1");
		byte [] signatureBytes = Convert.FromBase64String(CypherText);

		// The text is hashed with the same encoding and SHA1 as SignString; a different encoding
		// makes verification return false.
		byte [] hashBytes = SHA1.HashData(textEncoding.GetBytes(PlainText));
		return deformatter.VerifySignature(hashBytes, signatureBytes);
	}
}
