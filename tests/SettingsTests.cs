using Gardavia.Security.Cryptography;

namespace Tests;

public class SettingsTests
{
    [Fact]
    public void S3_AesStringAndFileRoundTrip()
    {
        byte[] key = "0123456789abcdef0123"u8.ToArray(), iv = "iv"u8.ToArray();
        Assert.Equal(32, AesHelper.FormatKey(key).Length);
        Assert.Equal(16, AesHelper.FormatIV(iv).Length);

        var cypher = AesHelper.EncryptString("密文 text", key, iv);
        Assert.NotEqual("密文 text", cypher);
        Assert.Equal("密文 text", AesHelper.DecryptString(cypher, key, iv));

        string plain = Path.GetTempFileName(), enc = Path.GetTempFileName(), dec = Path.GetTempFileName();
        var data = Enumerable.Range(0, 100_000).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(plain, data);
        File.WriteAllBytes(dec, new byte[200_000]);
        AesHelper.EncryptFile(plain, enc, key, iv);
        AesHelper.DecryptFile(enc, dec, key, iv);
        Assert.Equal(data, File.ReadAllBytes(dec));
    }
}
