using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using QuadaZo;
using Xunit;

public class LicenseTests
{
    static string Key(byte[] payload, byte[] signature)
    { return Convert.ToBase64String(payload) + "." + Convert.ToBase64String(signature); }

    [Fact]
    public void KeysNotSignedByThePortalAreRefused()
    {
        Sandbox.Fresh();
        byte[] payload = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(new LicenseData
        { Name = "Ana", Device = LicenseCore.DeviceId, Expires = DateTime.UtcNow.AddDays(30).Ticks }));
        using (var other = new RSACryptoServiceProvider(2048))
        {
            byte[] signature = other.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            byte[] tampered = (byte[])payload.Clone(); tampered[10] ^= 1;
            foreach (string key in new[] { Key(payload, signature), Key(tampered, signature), "garbage", "a.b.c", "%%%.%%%" })
            {
                Assert.Equal("Chave de licença inválida.", LicenseService.Activate(key));
                Assert.Null(LicenseCore.Verify(key));
            }
        }
        Assert.Equal("Cole sua chave de licença.", LicenseService.Activate("  "));
        Assert.Null(LicenseService.Current);
        Assert.False(File.Exists(LicenseService.File));
    }

    [Fact]
    public void NoticesFollowTheTimeLeft()
    {
        DateTime now = DateTime.UtcNow;
        Func<double, LicenseData> days = d => new LicenseData { Name = "Ana", Expires = now.AddDays(d).Ticks };
        Assert.Equal("Ativação pendente", LicenseNotice.For(null, now, false).Status);
        Assert.Equal("Vitalício", LicenseNotice.For(new LicenseData { Lifetime = true }, now, false).Status);
        LicenseNotice ten = LicenseNotice.For(days(10), now, false), three = LicenseNotice.For(days(3), now, false), gone = LicenseNotice.For(days(-1), now, true);
        Assert.Equal("10 dias restantes", ten.Status);
        Assert.False(ten.Attention);
        Assert.Equal("Vence em breve", three.Status);
        Assert.True(three.Attention && !three.Expired);
        Assert.Equal("Licença vencida", gone.Status);
        Assert.True(gone.Expired);
        Assert.StartsWith("Expired on ", gone.Detail);
        Assert.Equal("1 dia restante", LicenseCore.Remaining(days(.5), now));
        Assert.Equal("2 dias restantes", LicenseCore.Remaining(days(1.2), now));
    }

    [Fact]
    public void PortalAcceptsOnlyAJsonTrueOk()
    {
        int port = new Random().Next(20000, 40000);
        string[] replies = { "{\"ok\":true}", "{\"ok\":\"true\"}", "{\"ok\":1}", "{\"ok\":true,\"pad\":\"" + new string('x', 4100) + "\"}" };
        using (var listener = new HttpListener())
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task serve = Task.Run(() =>
            {
                foreach (string reply in replies)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var target = new Uri("http://127.0.0.1:" + port + "/api.php");
            Assert.True(LicensePortal.Send(target, new { action = "heartbeat" }));
            Assert.False(LicensePortal.Send(target, new { action = "heartbeat" }));
            Assert.False(LicensePortal.Send(target, new { action = "heartbeat" }));
            Assert.False(LicensePortal.Send(target, new { action = "heartbeat" }));
            serve.Wait(5000);
        }
        Assert.Throws<ArgumentException>(() => LicensePortal.Send(new Uri("http://licensing.example/controlx/api.php"), new { }));
    }
}
