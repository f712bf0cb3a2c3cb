/*
 * Produces MD5 digests of a string (UTF-16 by default) or of a file's contents. Each digest is
 * converted with Cast.BytesToHexString and logged at debug level before it is returned.
 */
using System.Text;
using System.IO;
using System.Security.Cryptography;
using log4net.Core;

namespace Gardavia.Security.Cryptography;

public class MD5Helper
{
	public static string EncryptString( string PlainText, Encoding? textEncoding = null )
	{
		textEncoding ??= Encoding.Unicode;

		byte [] inputBytes = textEncoding.GetBytes(PlainText);
		byte [] hashBytes = MD5.HashData(inputBytes);
		var ret = Cast.BytesToHexString(hashBytes);
		log4netHelper.WriteLog(Level.Debug, $"{nameof(MD5Helper)}.{nameof(EncryptString)} - MD5Hash={ret}");
		return ret;
	}

	public static string EncryptFile( string inName )
	{
		var md5 = MD5.Create();
		using (FileStream inputFile = new FileStream(inName, FileMode.Open, FileAccess.Read))
		{
			// ComputeHash reads the stream to its end, so the whole file is hashed without being
			// loaded into memory at once.
			var data = md5.ComputeHash(inputFile);
			var ret = Cast.BytesToHexString(data);
			log4netHelper.WriteLog(Level.Debug, $"{nameof(MD5Helper)}.{nameof(EncryptFile)} - 文件={inName}\tMD5Hash={ret}");
			return ret;
		}
	}
}
