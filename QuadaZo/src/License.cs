using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace QuadaZo
{
    /// <summary>
    /// The signed content of a licence key. Expires holds UTC ticks.
    /// </summary>
    internal sealed class LicenseData
    {
        public string Name;
        public string Device;
        public long Expires;
        public bool Lifetime;
    }

    internal static class LicenseCore
    {
        /// <summary>
        /// This PC's id: SHA-256 of its machine and user domain names, in lowercase hex.
        /// </summary>
        public static readonly string DeviceId = Hash(Environment.MachineName + "|" + Environment.UserDomainName);

        static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// A key is base64(payload) + "." + base64(signature): the payload is the UTF-8 JSON of
        /// LicenseData, signed with RSA PKCS#1 v1.5 over SHA-256 by the portal's key. Null for
        /// anything malformed or not signed by that key.
        /// </summary>
        public static LicenseData Signed(string key)
        {
            try
            {
                string[] parts = key.Trim().Split('.');
                if (parts.Length != 2) return null;
                byte[] payload = Convert.FromBase64String(parts[0]), signature = Convert.FromBase64String(parts[1]);
                using (var rsa = new RSACryptoServiceProvider { PersistKeyInCsp = false })
                {
                    rsa.FromXmlString(LicensePortal.AdditionalPublicKey);
                    if (!rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
                }
                return new JavaScriptSerializer().Deserialize<LicenseData>(Encoding.UTF8.GetString(payload));
            }
            catch { return null; }
        }

        /// <summary>
        /// A signed key issued for this PC, else null.
        /// </summary>
        public static LicenseData Verify(string key)
        {
            LicenseData license = Signed(key);
            return license != null && license.Device == DeviceId ? license : null;
        }

        /// <summary>
        /// Whole days left, rounded up: 1.2 days give "2 dias restantes".
        /// </summary>
        public static string Remaining(LicenseData license, DateTime now)
        {
            int days = (int)Math.Ceiling((new DateTime(license.Expires, DateTimeKind.Utc) - now.ToUniversalTime()).TotalDays);
            return days == 1 ? "1 dia restante" : days + " dias restantes";
        }
    }

    internal static class LicenseService
    {
        public static LicenseData Current { get; private set; }

        public static string File
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ControlX", "license.key"); }
        }

        /// <summary>
        /// Reads the licence file at start; a missing, unreadable or unverified file leaves Current
        /// null.
        /// </summary>
        public static void Load()
        {
            try { Current = System.IO.File.Exists(File) ? LicenseCore.Verify(System.IO.File.ReadAllText(File)) : null; }
            catch { Current = null; }
        }

        /// <summary>
        /// Returns the message to show. Only a key that verifies for this PC and has not expired is
        /// saved and becomes Current.
        /// </summary>
        public static string Activate(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return "Cole sua chave de licença.";
            LicenseData license = LicenseCore.Signed(key);
            if (license == null) return "Chave de licença inválida.";
            if (license.Device != LicenseCore.DeviceId) return "Esta licença pertence a outro PC.";
            if (LicenseNotice.For(license, DateTime.Now, false).Expired) return "Esta licença está vencida.";
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            System.IO.File.WriteAllText(File, key.Trim());
            Current = license;
            LicensePortal.RecordIssued(key.Trim());
            return "Licença ativada com sucesso.";
        }
    }
}
