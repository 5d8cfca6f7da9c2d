/*
 * Installs an application payload, embedded as a zip resource, into a folder named after the
 * manifest, checking every file against a tab-separated manifest resource. Install derives the
 * folder name from the manifest's SHA-256 and reuses the folder when Valid confirms its marker
 * file and each file's size and hash. Otherwise it moves any existing folder aside, extracts into
 * a uniquely named staging folder, hashes each written file, writes the marker and renames staging
 * into place. VerifyArchive runs the same checks against the zip without writing anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

internal static class Package {
    /// <summary>
    /// Hash holds lowercase hex SHA-256 text, compared as a string with Hex output.
    /// </summary>
    internal sealed class Item { public string Name; public string Hash; public long Size; }
    /// <summary>
    /// BitConverter gives "AB-0F"; dropping dashes and lowercasing yields "ab0f", the manifest's
    /// format.
    /// </summary>
    internal static string Hex(byte[] data) { return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant(); }
    internal static Stream Resource(string name) {
        Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        // A missing resource throws here, so callers never handle a null stream.
        if (s == null) throw new InvalidDataException("O pacote do aplicativo está incompleto.");
        return s;
    }
    internal static List<Item> Manifest() {
        List<Item> result = new List<Item>();
        using (StreamReader reader = new StreamReader(Resource("ControlX.Manifest"), Encoding.UTF8)) {
            string line;
            while ((line = reader.ReadLine()) != null) {
                // Blank lines are skipped; every other line must be hash, size and name split by
                // tabs, and long.Parse throws on a bad size.
                if (line.Length == 0) continue;
                string[] parts = line.Split('\t');
                if (parts.Length != 3) throw new InvalidDataException("Manifesto inválido.");
                result.Add(new Item { Hash = parts[0], Size = long.Parse(parts[1]), Name = parts[2] });
            }
        }
        return result;
    }
    internal static string CacheKey() {
        // The key is the first 24 hex characters of the manifest's hash, so any manifest change
        // selects a new install folder while an unchanged one reuses it.
        using (SHA256 sha = SHA256.Create()) using (Stream m = Resource("ControlX.Manifest")) return Hex(sha.ComputeHash(m)).Substring(0, 24);
    }
    internal static string Target(string root, string relative) {
        // The root gets exactly one trailing separator so "C:\App" is not accepted as a prefix of
        // "C:\AppX".
        string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // Rooted names and any colon, such as a drive letter or stream suffix, are refused before
        // combining.
        if (Path.IsPathRooted(relative) || relative.IndexOf(':') >= 0) throw new InvalidDataException("Caminho inválido no pacote.");
        string full = Path.GetFullPath(Path.Combine(fullRoot, relative.Replace('/', Path.DirectorySeparatorChar)));
        // After GetFullPath resolves "..", the result must still begin with the root; "../x"
        // resolves outside it and throws.
        if (!full.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Caminho fora da pasta do aplicativo.");
        // Where the separator is '\' (Windows) adds the extended-length prefix so paths longer than
        // MAX_PATH still open; a UNC path "\\server\share\x" becomes "\\?\UNC\server\share\x".
        // Elsewhere (Mono on Unix) the prefix can't be opened, so the path stays as it is.
        if (Path.DirectorySeparatorChar != '\\') return full;
        return full.StartsWith(@"\\", StringComparison.Ordinal) ? @"\\?\UNC\" + full.Substring(2) : @"\\?\" + full;
    }
    internal static bool Valid(string root, List<Item> manifest, Action<int,string> progress) {
        // The marker is written only after a full extraction, so a folder without it counts as
        // invalid.
        if (!Directory.Exists(root) || !File.Exists(Path.Combine(root, ".complete"))) return false;
        int checkedCount = 0;
        foreach (Item item in manifest) {
            string p = Target(root, item.Name);
            // The length check comes first, so a wrongly sized file is rejected without hashing
            // it.
            if (!File.Exists(p) || new FileInfo(p).Length != item.Size) return false;
            using (SHA256 sha = SHA256.Create()) using (FileStream fs = File.OpenRead(p)) if (Hex(sha.ComputeHash(fs)) != item.Hash) return false;
            // The third of four items reports 75; an empty manifest never enters the loop, so
            // there is no division by zero.
            progress((++checkedCount) * 100 / manifest.Count, "Verificando arquivos do aplicativo...");
        }
        return true;
    }
    internal static void VerifyArchive(Action<int,string> progress) {
        List<Item> manifest = Manifest();
        using (ZipArchive zip = new ZipArchive(Resource("ControlX.Payload"), ZipArchiveMode.Read)) {
            if (zip.Entries.Count != manifest.Count) throw new InvalidDataException("Quantidade de arquivos inválida.");
            // Names match case-insensitively; two manifest names differing only in case make Add
            // throw.
            Dictionary<string,Item> expected = new Dictionary<string,Item>(StringComparer.OrdinalIgnoreCase);
            foreach (Item item in manifest) expected.Add(item.Name, item);
            int n = 0;
            foreach (ZipArchiveEntry e in zip.Entries) {
                Item item; if (!expected.TryGetValue(e.FullName, out item) || e.Length != item.Size) throw new InvalidDataException("Arquivo inválido: " + e.FullName);
                using (SHA256 sha = SHA256.Create()) using (Stream s = e.Open()) if (Hex(sha.ComputeHash(s)) != item.Hash) throw new InvalidDataException("Arquivo corrompido: " + e.FullName);
                // Removing each match means a duplicated zip entry fails its lookup the second
                // time.
                expected.Remove(e.FullName);
                progress((++n) * 100 / manifest.Count, "Verificando pacote...");
            }
            if (expected.Count != 0) throw new InvalidDataException("Arquivos ausentes.");
        }
    }
    internal static string Install(Action<int,string> progress, string suppliedRoot) {
        List<Item> manifest = Manifest();
        // A null root falls back to LocalApplicationData\ControlX\App.
        string baseDir = suppliedRoot ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ControlX", "App");
        baseDir = Path.GetFullPath(baseDir); Directory.CreateDirectory(baseDir);
        string finalDir = Path.Combine(baseDir, CacheKey());
        if (Valid(finalDir, manifest, progress)) return finalDir;
        // A folder that failed validation is renamed aside with a random suffix, freeing the name
        // for the final move.
        if (Directory.Exists(finalDir)) Directory.Move(finalDir, finalDir + ".invalid-" + Guid.NewGuid().ToString("N").Substring(0,8));
        string staging = Path.Combine(baseDir, ".preparando-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(staging);
        try {
            using (ZipArchive zip = new ZipArchive(Resource("ControlX.Payload"), ZipArchiveMode.Read)) {
                if (zip.Entries.Count != manifest.Count) throw new InvalidDataException("O pacote está incompleto.");
                Dictionary<string,Item> expected = new Dictionary<string,Item>(StringComparer.OrdinalIgnoreCase); foreach (Item x in manifest) expected.Add(x.Name, x);
                // Progress is weighted by bytes: 300 of 1200 bytes reports 25; Math.Max prevents
                // division by zero when all sizes are 0.
                long total = 0; foreach (Item x in manifest) total += x.Size; long done = 0;
                foreach (ZipArchiveEntry e in zip.Entries) {
                    Item item; if (!expected.TryGetValue(e.FullName, out item) || e.Length != item.Size) throw new InvalidDataException("Arquivo inesperado no pacote.");
                    string output = Target(staging, e.FullName); Directory.CreateDirectory(Path.GetDirectoryName(output));
                    // CreateNew throws if the file already exists in staging.
                    using (Stream s = e.Open()) using (FileStream d = new FileStream(output, FileMode.CreateNew, FileAccess.Write, FileShare.None)) s.CopyTo(d);
                    // The hash is taken from the written file, so the copy on disk is what gets
                    // verified.
                    using (SHA256 sha = SHA256.Create()) using (FileStream fs = File.OpenRead(output)) if (Hex(sha.ComputeHash(fs)) != item.Hash) throw new InvalidDataException("Falha na verificação de " + item.Name);
                    expected.Remove(e.FullName); done += item.Size; progress((int)(done * 100 / Math.Max(1, total)), "Preparando Control X...");
                }
                if (expected.Count != 0) throw new InvalidDataException("Arquivos ausentes no pacote.");
            }
            // The marker is written last, holding the cache key, just before the rename publishes
            // the folder.
            File.WriteAllText(Path.Combine(staging, ".complete"), CacheKey());
            Directory.Move(staging, finalDir); return finalDir;
        } catch {
            string fullStaging = Path.GetFullPath(staging);
            string fullBase = baseDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Staging is deleted only if it lies under the base folder and carries the staging
            // prefix; delete errors are swallowed so the original exception is rethrown.
            if (fullStaging.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase) && Path.GetFileName(fullStaging).StartsWith(".preparando-", StringComparison.Ordinal)) try { Directory.Delete(fullStaging, true); } catch {}
            throw;
        }
    }
}
