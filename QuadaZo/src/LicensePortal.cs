using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace QuadaZo
{
    // Talks to the ControlX portal's license endpoint (api.php). Two duties:
    //   1. RecordIssued - queue an issued license token and send it to the
    //      server until it is accepted.
    //   2. Pulse - every ~5 min the running app reports its local license to
    //      the portal. ServerConnected records whether the last attempt
    //      reached the portal.
    internal static class LicensePortal
    {
        // Public RSA key embedded in the binary.
        internal const string AdditionalPublicKey = "<RSAKeyValue><Modulus>o2IPtifQU+EkLuy+y271UTKFn0qG5QNVq9Mq2B3PlUsKa0qyanoitRYv6JJokCuBP3XC46+yeeyz0DrYQzfIQW6HMJJxvUC8jrdkPWksJIMVzolXIrivDVk7ci1htaugudAxZUh7U3Tr4q8kill0TAUMnkmffdvYeG2IkbWJVlBEqBJgCITMZaCuoZaWJh3yKhKebcZeUB46e6kjlhlvevZPEvdswb4eDvruEFKXrL4FmzUDmPKlNK5cwZHYf1Zh/Nf5UwgpY45Rqx2L851ZfocgrP3Zt/AwZzMHkvtcnfIXDgB1fpsAKchD3W2Twh8UrLQjLjF0ukG4Q0qRoykyUQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        internal const string Address = "https://licensing.example/controlx/";

        // Written by the heartbeat request: ServerConnected is true when the
        // last heartbeat got an ok reply; ServerChecked once one has finished.
        public static volatile bool ServerConnected;
        public static volatile bool ServerChecked;

        static int sendingQueue;

        /// <summary>
        /// This is a per-user folder, matching the CurrentUser DPAPI scope of the queued files.
        /// </summary>
        static string QueueDirectory
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ControlX", "issued-pending");
            }
        }

        // POST JSON to the endpoint. True only on a clean ok:true reply;
        // any network/parse failure is the caller's cue to treat it as "unsent".
        internal static bool Send(Uri target, object message)
        {
            // The scheme check sits outside the try, so a plain HTTP address throws instead of
            // returning false.
            if (target.Scheme != "https" && !target.IsLoopback) throw new ArgumentException("HTTPS required");
            try
            {
                // Adds TLS 1.2 to the process-wide protocol set without removing the ones already
                // enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                byte[] payload = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(message));
                var request = (HttpWebRequest)WebRequest.Create(target);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                // A 3xx reply comes back as a non-200 response and counts as a failed send.
                request.AllowAutoRedirect = false;
                request.Timeout = 4000;
                request.ReadWriteTimeout = 4000;
                request.ContentLength = payload.Length;
                using (Stream stream = request.GetRequestStream()) stream.Write(payload, 0, payload.Length);
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode != HttpStatusCode.OK) return false;
                    using (Stream stream = response.GetResponseStream())
                    {
                        // One byte over the 4096 limit is allowed, so an oversized reply fills the
                        // buffer and is rejected.
                        byte[] bodyBuffer = new byte[4097];
                        int got = 0;
                        int read;
                        while (got < bodyBuffer.Length && (read = stream.Read(bodyBuffer, got, bodyBuffer.Length - got)) > 0) got += read;
                        if (got > 4096) return false;
                        var reply = new JavaScriptSerializer().DeserializeObject(Encoding.UTF8.GetString(bodyBuffer, 0, got)) as Dictionary<string, object>;
                        // Only a JSON boolean true counts as accepted; "true" or 1 does not.
                        object ok; return reply != null && reply.TryGetValue("ok", out ok) && ok is bool && (bool)ok;
                    }
                }
            }
            catch { return false; }
        }

        // Durably queue the raw signed token (DPAPI, user scope), then try to send
        // the queue until the server has it.
        public static bool RecordIssued(string token)
        {
            try
            {
                Directory.CreateDirectory(QueueDirectory);
                string key;
                using (var sha = SHA256.Create())
                    key = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(token))).Replace("-", "");
                File.WriteAllBytes(Path.Combine(QueueDirectory, key + ".dat"),
                    ProtectedData.Protect(Encoding.UTF8.GetBytes(token), null, DataProtectionScope.CurrentUser));
                // The flush runs in the background, so true means queued, not yet accepted.
                FlushIssued();
                return true;
            }
            catch { return false; }
        }

        public static void FlushIssued()
        {
            // Single-flight: sendingQueue lets only one flush run at a time.
            if (Interlocked.Exchange(ref sendingQueue, 1) != 0) return;
            Task.Run(delegate
            {
                try
                {
                    if (!Directory.Exists(QueueDirectory)) return;
                    int sent = 0;
                    foreach (string path in Directory.GetFiles(QueueDirectory, "*.dat"))
                    {
                        // At most 100 files are attempted per pass, counting skipped and
                        // unreadable ones.
                        if (++sent > 100) break;
                        try
                        {
                            // Oversized files are skipped and stay in the queue.
                            if (new FileInfo(path).Length > 20000) continue;
                            string token = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser));
                            if (Send(new Uri("https://licensing.example/controlx/api.php"), new
                            {
                                action = "register",
                                token = token
                            })) File.Delete(path);
                            else break;
                        }
                        catch { /* corrupt or unreadable - leave it for later */ }
                    }
                }
                finally { Interlocked.Exchange(ref sendingQueue, 0); }
            });
        }

        static DateTime lastPulse = DateTime.MinValue;

        public static void Pulse(string licensePath, string device, string version)
        {
            // The first call always passes because lastPulse starts at MinValue.
            if (DateTime.UtcNow - lastPulse < TimeSpan.FromMinutes(5)) return;
            // The timestamp is set before sending, so a failed heartbeat also waits the full five
            // minutes.
            lastPulse = DateTime.UtcNow;
            Task.Run(delegate
            {
                try
                {
                    // Returning here leaves ServerConnected unchanged but still sets
                    // ServerChecked.
                    if (!File.Exists(licensePath) || new FileInfo(licensePath).Length > 16000) return;
                    string lic = File.ReadAllText(licensePath);
                    ServerConnected = Send(new Uri("https://licensing.example/controlx/api.php"), new
                    {
                        action = "heartbeat",
                        token = lic,
                        device = device,
                        computer = Environment.MachineName,
                        version = version
                    });
                }
                catch { ServerConnected = false; }
                finally { ServerChecked = true; }
            });
        }
    }
}
