// Stand-in of the download server (not the real server): serves the files of its folder (download/) by their path
// under "down/", 404 when absent. Each folder bundle_src/<name>/ is built at start into the bundle <name>.zip (an
// AssetBundle here is a zip of resource files), served as <BundleType>/bundles/<name>.zip; when an update json
// (<BundleType>/<version>/<version>_update.json) is served, each bundle it lists that was built gets its file,
// size and version (a hash of the bundle's files, the client's cache key) and an index entry for each file it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    public class Download
    {
        class Bundle
        {
            public string Name;
            public byte[] Zip;
            public int Version;
            public List<string> Files = new List<string>(); // paths inside the zip
        }

        readonly string m_root;
        readonly Dictionary<string, Bundle> m_bundles = new Dictionary<string, Bundle>();

        public Download(string root)
        {
            m_root = Path.GetFullPath(root);
            string src = Path.Combine(m_root, "bundle_src");
            if (!Directory.Exists(src)) return;
            foreach (string dir in Directory.GetDirectories(src))
            {
                Bundle b = Build(dir);
                m_bundles[b.Name] = b;
            }
        }

        static Bundle Build(string dir)
        {
            Bundle b = new Bundle { Name = Path.GetFileName(dir) };
            List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            using (MemoryStream zip = new MemoryStream())
            using (IncrementalHash hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
            {
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (string file in files)
                    {
                        string entry = Path.GetRelativePath(dir, file).Replace('\\', '/');
                        byte[] data = File.ReadAllBytes(file);
                        using (Stream s = archive.CreateEntry(entry).Open()) s.Write(data, 0, data.Length);
                        hash.AppendData(Encoding.UTF8.GetBytes(entry));
                        hash.AppendData(data);
                        b.Files.Add(entry);
                    }
                }
                b.Zip = zip.ToArray();
                b.Version = BitConverter.ToInt32(hash.GetHashAndReset(), 0) & 0x7fffffff;
            }
            return b;
        }

        // path: what follows "down/"; null when there is no such file
        public byte[] Get(string path)
        {
            string[] parts = path.Split('/');
            if (Array.IndexOf(parts, "..") >= 0) return null;

            if (parts.Length == 3 && parts[1] == "bundles" && parts[2].EndsWith(".zip")
                && m_bundles.TryGetValue(parts[2].Substring(0, parts[2].Length - 4), out Bundle bundle))
                return bundle.Zip;

            string file = Path.Combine(m_root, path);
            if (!File.Exists(file)) return null;
            if (parts.Length == 3 && parts[2] == parts[1] + "_update.json")
                return Encoding.UTF8.GetBytes(FillUpdate(File.ReadAllText(file)));
            return File.ReadAllBytes(file);
        }

        string FillUpdate(string json)
        {
            JsonObject update = JsonNode.Parse(json).AsObject();
            JsonObject index = update["index"] as JsonObject;
            if (index == null) update["index"] = index = new JsonObject();
            JsonObject bundles = update["bundles"] as JsonObject ?? new JsonObject();
            foreach (KeyValuePair<string, JsonNode> kv in bundles)
            {
                if (!m_bundles.TryGetValue(kv.Key, out Bundle b)) continue;
                JsonObject entry = kv.Value.AsObject();
                entry["file"] = b.Name + ".zip";
                entry["size"] = b.Zip.Length;
                entry["version"] = b.Version;
                foreach (string f in b.Files)
                    index[Path.GetFileNameWithoutExtension(f)] = b.Name;
            }
            return update.ToJsonString();
        }
    }
}
