/*
 * Checks a JSON release feed for a newer version, asks the user whether to update, and saves the
 * published executable to a path the user picks after checking its size and SHA-256 hash. Check
 * runs the network and file work inside Task.Run and updates the label and dialogs between awaits.
 * Request builds both HTTP calls, and Allowed must accept the feed's download URL before any
 * download starts. The file is first written to a temporary .part file, which the finally block
 * deletes unless it has been moved onto the target.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace QuadaZo
{
    internal static class ApplicationUpdates
    {
        private const string Host = "updates.example";
        private const string Feed = "https://" + Host + "/controlx/update.php";

        /// <summary>
        /// Holds the feed's JSON as deserialized by JavaScriptSerializer, so the field names must
        /// match the feed's keys.
        /// </summary>
        internal sealed class Release
        {
            public string version;
            public string url;
            public string sha256;
            public string notes;
            public long size;
        }

        internal static bool Allowed(Uri url)
        {
            // The URL must meet every condition. An explicit non-default port fails, and a path
            // ending in ".EXE" passes because the extension is compared ignoring case.
            return url != null
                && url.Scheme == Uri.UriSchemeHttps
                && url.Host == Host
                && url.IsDefaultPort
                && string.IsNullOrEmpty(url.UserInfo)
                && url.AbsolutePath.StartsWith("/controlx/downloads/", StringComparison.Ordinal)
                && url.AbsolutePath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
        }

        private static HttpWebRequest Request(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            // Redirects are not followed, so each request stays on the URI that was built or
            // checked.
            request.AllowAutoRedirect = false;
            request.Timeout = 15000;
            request.ReadWriteTimeout = 30000;
            request.UserAgent = "ControlX/3.83";
            return request;
        }

        public static async Task Check(IWin32Window owner, ReadableLabel label)
        {
            string partial = null;
            try
            {
                label.Text = "Verificando atualização…";
                Release release = await Task.Run(() =>
                {
                    // The OR adds TLS 1.2 to the protocols already enabled for the process,
                    // without removing any.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                    using (WebResponse response = Request(new Uri(Feed)).GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        char[] buffer = new char[16385];
                        int read = reader.ReadBlock(buffer, 0, buffer.Length);
                        // The buffer holds one character more than the limit. Filling it
                        // completely means the feed is longer than 16384 characters, so it is
                        // rejected instead of being parsed cut short.
                        if (read > 16384) throw new Exception("Resposta inválida.");
                        return new JavaScriptSerializer().Deserialize<Release>(new string(buffer, 0, read));
                    }
                });
                Version current = new Version("3.83");
                Version next;
                if (release == null || !Version.TryParse(release.version, out next)) throw new Exception("Nenhuma versão publicada.");
                // Version compares its parts as numbers. A feed value of "3.84" is newer than
                // 3.83, but "3.9" has minor 9, which is less than 83, so it counts as older.
                if (next <= current) { label.Text = "Você está usando a versão mais recente."; return; }
                Uri uri; string expected;
                // A null sha256 becomes "" and fails the 64-hex-digit pattern. The size must be
                // positive and at most 1073741824 bytes.
                if (!Uri.TryCreate(release.url, UriKind.Absolute, out uri) || !Allowed(uri) || release.size <= 0 || release.size > 1073741824L || !Regex.IsMatch(expected = release.sha256 ?? "", "^[a-fA-F0-9]{64}$")) throw new Exception("Publicação de atualização inválida.");

                DialogResult result = MessageBox.Show(owner,
                    "Versão " + release.version + " disponível.\n" + (release.notes ?? "") + "\n\nBaixar agora? Seus ajustes serão preservados.",
                    "Control X · Atualização", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (result != DialogResult.Yes) { label.Text = "Nova versão disponível: " + release.version; return; }

                using (SaveFileDialog save = new SaveFileDialog())
                {
                    save.Filter = "Control X (*.exe)|*.exe";
                    save.FileName = "Control-X-" + next + ".exe";
                    save.OverwritePrompt = true;
                    // On cancel, partial is still null, so the finally block has nothing to
                    // delete.
                    if (save.ShowDialog(owner) != DialogResult.OK) return;
                    string target = save.FileName;
                    // A random suffix keeps the download apart from the target. CreateNew also
                    // fails if that name already exists.
                    string download = target + "." + Guid.NewGuid().ToString("N") + ".part";
                    partial = download;
                    label.Text = "Baixando e verificando atualização…";
                    await Task.Run(() =>
                    {
                        using (WebResponse response = Request(uri).GetResponse())
                        using (Stream input = response.GetResponseStream())
                        using (FileStream output = new FileStream(download, FileMode.CreateNew))
                        {
                            byte[] buffer = new byte[65536];
                            long total = 0;
                            int read;
                            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                total += read;
                                // Checking inside the loop stops the download at the first chunk
                                // that goes past the declared size.
                                if (total > release.size) throw new Exception("Tamanho da atualização inválido.");
                                output.Write(buffer, 0, read);
                            }
                            if (total != release.size) throw new Exception("Download incompleto.");
                        }
                        using (SHA256 sha = SHA256.Create())
                        using (FileStream input = File.OpenRead(download))
                        {
                            // BitConverter gives uppercase hex with dashes. With the dashes
                            // removed it has 64 characters, compared ignoring case because the
                            // regex accepts either case.
                            string hash = BitConverter.ToString(sha.ComputeHash(input)).Replace("-", "");
                            if (!string.Equals(hash, expected, StringComparison.OrdinalIgnoreCase)) throw new Exception("A verificação do arquivo falhou.");
                        }
                    });
                    // File.Replace needs an existing destination, so Move is used when the target
                    // does not exist yet.
                    if (File.Exists(target)) File.Replace(download, target, null); else File.Move(download, target);
                    partial = null;
                    label.Text = "Atualização baixada e conferida.";
                    MessageBox.Show(owner, "Download concluído. Feche o Control X e abra o novo arquivo para atualizar. Seus perfis e sua licença serão mantidos.", "Control X", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception)
            {
                // Every failure, whether network, format, size, hash or file error, ends in this
                // single message.
                label.Text = "Não foi possível verificar ou baixar. Tente novamente mais tarde.";
            }
            finally { if (partial != null) { try { File.Delete(partial); } catch {} } }
        }
    }
}
