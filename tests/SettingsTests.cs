/*
 * Checks the configuration, logging, cryptography and text-encoding helpers against real files. It
 * covers the app config and XML config readers and writers, saving into the user config folder,
 * the log4net loggers built from the shipped config file, the MD5/HMAC/RSA/AES helpers, and
 * encoding detection and conversion. The tests share process-wide state, including
 * Configs.Instance, the log4net repository and the current directory. Files they create are
 * deleted again so later runs start from the same state.
 */
using System.Text;
using Gardavia;
using Gardavia.Configuration;
using Gardavia.EF;
using Gardavia.Security.Cryptography;
using Gardavia.Text;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.Logging;

namespace Tests;

public class SettingsTests
{
    [Fact]
    public async Task S1_AppConfigAndXmlConfigGetSet()
    {
        // The values come from the shipped app config; Get returns the raw string and Get<int>
        // converts it.
        var app = Configs.Instance.AppConfig!;
        Assert.Equal("30", await app.Get("PersistentClient:Timeout_Idle"));
        Assert.Equal(5, await app.Get<int>("PersistentClient:ConnectTimeout"));

        var xmlFile = GlobalObject.DefaultConfigFolder + "SettingsTests.S1.xml";
        // Written into the default config folder so GetConfig can find it by file name; the reader
        // type is chosen by its full type name.
        File.WriteAllText(xmlFile, "<config><Db><Port>1433</Port><Name>main</Name></Db></config>");
        try
        {
            var xml = Configs.Instance.GetConfig("SettingsTests.S1.xml", "Gardavia.Configuration.XmlConfig")!;
            Assert.IsType<XmlConfig>(xml);
            Assert.Equal(1433, await xml.Get<int>("Db:Port"));
            // Set returns the value it stored, and the following Get must read the new value back.
            Assert.Equal("other", await xml.Set("Db:Name", "other"));
            Assert.Equal("other", await xml.Get("Db:Name"));
        }
        finally { File.Delete(xmlFile); }
    }

    [Fact]
    public async Task S1_SetWorksOnFreshInstall()
    {
        try { Directory.Delete(GlobalObject.ConfigFolder); } catch (IOException) { } // 仅删除空文件夹
        var userFile = GlobalObject.ConfigFolder + "AppConfig.json";
        try
        {
            // With the user config folder absent, Set must create it and write AppConfig.json
            // there.
            Assert.Equal("2", await Configs.Instance.AppConfig!.Set("SettingsTestsS1:B", "2"));
            var fresh = new JsonConfig { ConfigName = "AppConfig.json" };
            Assert.True(await fresh.Load());
            Assert.Equal("2", await fresh.Get("SettingsTestsS1:B"));
            // A new JsonConfig sees both the newly set key and the shipped default value.
            Assert.Equal(30, await fresh.Get<int>("PersistentClient:Timeout_Idle"));
        }
        finally { if (File.Exists(userFile)) File.Delete(userFile); }
    }

    [Fact]
    public async Task S1_AppSettingsSetFromAnotherWorkingFolder()
    {
        var file = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        File.WriteAllText(file, "{\"A\":{\"B\":\"0\"}}");
        var cwd = Directory.GetCurrentDirectory();
        // With the working folder moved to temp, relative paths resolve elsewhere, so Set must
        // still locate the appsettings.json beside the binaries.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        try
        {
            Assert.Equal("1", await Configs.Instance.AppSettings!.Set("A:B", "1"));
            var fresh = new JsonConfig { ConfigName = "appsettings.json" };
            Assert.True(await fresh.Load());
            Assert.Equal("1", await fresh.Get("A:B"));
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
            File.Delete(file);
            // Also removes the copy that Set saved in the user config folder.
            File.Delete(GlobalObject.ConfigFolder + "appsettings.json");
        }
    }

    static string ReadShared(string file)
    {
        if (!File.Exists(file)) return string.Empty;
        // Opens with ReadWrite and Delete sharing so files still held open by log4net appenders
        // can be read. A missing file yields an empty string, so Contains assertions fail instead
        // of throwing.
        using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
        return reader.ReadToEnd();
    }

    static IAppender[] Appenders(string loggerName) => ((Logger)LogManager.GetLogger(loggerName).Logger).Appenders.ToArray();

    [Fact]
    public async Task S2_LogsLandInFilesAndMsSqlLogger()
    {
        log4netHelper.UseConfigFile();
        var id = Guid.NewGuid().ToString("N");
        log4netHelper.LogToRollingFile(Level.Info, "rolling " + id);
        log4netHelper.DataBase_Log("select " + id); // 经 LogToEFRollingFile
        log4netHelper.WriteException(new InvalidOperationException("boom " + id));
        // The EF rolling file is expected to get only "Executing" messages from the
        // Database.Command category, and nothing from the "Other" category or "Executed" messages.
        using (var factory = LoggerFactory.Create(b => b.AddProvider(new LoggerProvider())))
        {
            factory.CreateLogger("Other").LogInformation("Executing other " + id);
            var command = factory.CreateLogger("Microsoft.EntityFrameworkCore.Database.Command");
            command.LogInformation("Executed done " + id);
            command.LogInformation("Executing command " + id);
        }

        // A memory appender attached only for this call captures the MsSql event without a
        // database; it is removed in finally.
        var mem = new MemoryAppender();
        var msSql = (Logger)LogManager.GetLogger(log4netHelper.MsSqlLoggerName).Logger;
        msSql.AddAppender(mem);
        try { log4netHelper.LogToMsSql(Level.Warn, "sql " + id); }
        finally { msSql.RemoveAppender(mem); }
        Assert.Equal("sql " + id, Assert.Single(mem.PopAllEvents()).RenderedMessage);

        string rolling = ((FileAppender)Appenders(log4netHelper.RollingLoggerName)[0]).File;
        string ef = ((FileAppender)Appenders(log4netHelper.EFRollingLoggerName)[0]).File;
        // Polls up to 200 × 50 ms = 10 s for the last messages written to each file, because file
        // output can lag behind the log calls.
        for (var i = 0; i < 200 && !(ReadShared(rolling).Contains("boom " + id) && ReadShared(ef).Contains("Executing command " + id)); i++)
            await Task.Delay(50);
        Assert.Contains("rolling " + id, ReadShared(rolling));
        Assert.Contains("boom " + id, ReadShared(rolling));
        var efText = ReadShared(ef);
        Assert.Contains("select " + id, efText);
        Assert.Contains("Executing command " + id, efText);
        Assert.DoesNotContain("Executed done " + id, efText);
        Assert.DoesNotContain("Executing other " + id, efText);
    }

    [Fact]
    public void S2_ShippedConfigSetsUpTheThreeLoggers()
    {
        log4netHelper.UseConfigFile();
        // Each rolling logger must have exactly one RollingFileAppender, with its file under
        // LogFolder and different from the other's.
        var files = new[] { log4netHelper.RollingLoggerName, log4netHelper.EFRollingLoggerName }
            .Select(n => Assert.IsType<RollingFileAppender>(Assert.Single(Appenders(n))).File).ToArray();
        Assert.All(files, f => Assert.StartsWith(GlobalObject.LogFolder, f));
        Assert.NotEqual(files[0], files[1]);
        Assert.IsType<AdoNetAppender>(Assert.Single(Appenders(log4netHelper.MsSqlLoggerName)));
        Assert.All(new[] { log4netHelper.RollingLoggerName, log4netHelper.EFRollingLoggerName, log4netHelper.MsSqlLoggerName },
            n => Assert.True(LogManager.GetLogger(n).IsDebugEnabled));
    }

    [Fact]
    public void S3_HashesRsaAndAes()
    {
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Helper.EncryptString("abc", Encoding.UTF8));
        var abc = Path.GetTempFileName();
        // WriteAllText writes UTF-8 without a BOM, so the file's bytes equal the string's and the
        // digests must match.
        File.WriteAllText(abc, "abc");
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Helper.EncryptFile(abc));
        // RFC 2202 测试向量
        Assert.Equal("EFFCDF6AE5EB2FA2D27416D5F184DF9C259A7C79",
            HMACSHA1Helper.EncryptString("what do ya want for nothing?", "Jefe", Encoding.UTF8, Encoding.UTF8));
        // Overload taking the key as raw bytes: 20 bytes of 0x0b.
        Assert.Equal("B617318655057264E28BC0B6FB378C8EF146BE00",
            HMACSHA1Helper.EncryptString("Hi There", Enumerable.Repeat((byte)0x0b, 20).ToArray(), Encoding.UTF8));

        string pri = RSAHelper.CreateKey(true), pub = RSAHelper.GetPubKey(pri);
        // A private key in XML form includes the <D> element; the derived public key must not.
        Assert.Contains("<D>", pri);
        Assert.DoesNotContain("<D>", pub);
        Assert.Equal("密文 text", RSAHelper.DecryptString(RSAHelper.EncryptString("密文 text", pub), pri));
        var sign = RSAHelper.SignString("签名", pri);
        Assert.True(RSAHelper.VerifyString(sign, pub, "签名"));
        // Changing the message by one character must make verification fail.
        Assert.False(RSAHelper.VerifyString(sign, pub, "签名!"));

        byte[] key = "0123456789abcdef0123"u8.ToArray(), iv = "iv"u8.ToArray();
        // A 20-byte key is expected to be formatted to 32 bytes and a 2-byte IV to 16 bytes.
        Assert.Equal(32, AesHelper.FormatKey(key).Length);
        Assert.Equal(16, AesHelper.FormatIV(iv).Length);

        var cypher = AesHelper.EncryptString("密文 text", key, iv);
        Assert.NotEqual("密文 text", cypher);
        Assert.Equal("密文 text", AesHelper.DecryptString(cypher, key, iv));

        string plain = Path.GetTempFileName(), enc = Path.GetTempFileName(), dec = Path.GetTempFileName();
        var data = Enumerable.Range(0, 100_000).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(plain, data);
        // The output file is pre-filled with twice the plaintext length, so the comparison passes
        // only if DecryptFile replaces the old content.
        File.WriteAllBytes(dec, new byte[200_000]);
        AesHelper.EncryptFile(plain, enc, key, iv);
        AesHelper.DecryptFile(enc, dec, key, iv);
        Assert.Equal(data, File.ReadAllBytes(dec));
        foreach (var f in new[] { abc, plain, enc, dec }) File.Delete(f);
    }

    [Fact]
    public void S3_RsaFileRoundTripsInBlocks()
    {
        string pri = RSAHelper.CreateKey(true), plain = Path.GetTempFileName(), enc = Path.GetTempFileName(), dec = Path.GetTempFileName();
        var data = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray(); // 2048 位密钥 OAEP-SHA256 每块 190 字节: 6 块
        File.WriteAllBytes(plain, data);
        RSAHelper.EncryptFile(plain, enc, RSAHelper.GetPubKey(pri));
        RSAHelper.DecryptFile(enc, dec, pri);
        // 1000 bytes make five full 190-byte blocks plus 50 bytes, six blocks in all, each
        // encrypted to 256 bytes: 6 × 256 = 1536.
        Assert.Equal(6 * 256, new FileInfo(enc).Length);
        Assert.Equal(data, File.ReadAllBytes(dec));
        foreach (var f in new[] { plain, enc, dec }) File.Delete(f);
    }

    [Fact]
    public async Task S4_DetectReadAndConvertEncoding()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var text = string.Concat(Enumerable.Repeat("中文文本编码检测，读取全部内容。", 20));
        File.WriteAllText(path + ".txt", text); // UTF-8，无 BOM
        // The result names the file by path without extension plus the extension, and receives the
        // detected encoding and success state.
        var result = new TxtTaskResult { FullFileNameWithoutExt = path, FileExt = ".txt" };
        Assert.Equal(text, TxtFileHelper.ReadAllText(result));
        Assert.True(result.Success);
        Assert.Equal(Encoding.UTF8.WebName, result.Encoding!.WebName);

        await TxtFileHelper.ConvertEncoding(result, Encoding.Unicode, CancellationToken.None);
        // After conversion to Encoding.Unicode, the file must start with that encoding's 2-byte
        // preamble.
        Assert.Equal(Encoding.Unicode.GetPreamble(), File.ReadAllBytes(path + ".txt")[..2]);
        await TxtFileHelper.ConvertEncoding(result, Encoding.UTF8, CancellationToken.None);
        // After converting back to UTF-8, Message must hold the fixed success string and the text
        // must read back unchanged.
        Assert.Equal("转码成功", result.Message);
        Assert.Equal(text, File.ReadAllText(path + ".txt", Encoding.UTF8));
        File.Delete(path + ".txt");
    }
}
