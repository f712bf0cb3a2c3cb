// A caller of the libraries: a few calls across the parts, printing what they return.
using Gardavia;
using Gardavia.ConnectionStrings;
using Gardavia.Extension;
using Gardavia.Security.Cryptography;
using LeaseSign.Model;
using Newtonsoft.Json;
using Notification.Model;

log4netHelper.UseConfigFile();
log4netHelper.WriteLog(log4net.Core.Level.Info, "example started");

// "42" converts to the int 42, so the line prints 43.
Console.WriteLine($"\"42\".ChangeTypeT<int>() + 1 = {"42".ChangeTypeT<int>() + 1}");
Console.WriteLine($"OutBounce(0.5) = {Easer.Evaluate(EaseType.OutBounce, 0.5f)}");
Console.WriteLine($"Idle timeout = {Configs.Instance.AppConfig!.Get("PersistentClient:Timeout_Idle").Result} s");
Console.WriteLine(Common.GetConnectionString(DBProduct.MySql, "localhost", 3306, "root", "secret", "shop"));
// The hash is taken over the UTF-8 bytes of "abc", so another encoding would give another hash for
// non-ASCII text.
Console.WriteLine($"MD5(\"abc\") = {MD5Helper.EncryptString("abc", System.Text.Encoding.UTF8)}");

// The same 16 bytes serve as both key and IV; decryption below must be given the same pair.
var key = "0123456789abcdef"u8.ToArray();
var cypher = AesHelper.EncryptString("hello", key, key);
// Decrypting the Base64 text with the same key and IV should print "hello" again.
Console.WriteLine($"AES: {cypher} -> {AesHelper.DecryptString(cypher, key, key)}");

var row = JsonConvert.DeserializeObject<LeaseSignRequestListObject>(
    """{"LogementNo":"12","LogementRue":"rue Nord","LogementApp":"3","LogementMunicipalite":"Laval"}""")!;
Console.WriteLine($"Lease: {row.Logement}");
Console.WriteLine($"Notification result: {new NotificationRequestCreationResult(1, NotificationRequestHandle.RouteTemplate)}");
