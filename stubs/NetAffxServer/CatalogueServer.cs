// Stand-in for the vendor's catalogue server: serves a catalogue computed from a folder of library
// files on 127.0.0.1, the zips it lists, and a short text for any other GET, also when asked as a proxy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using NetAffxLibraryHandler;
using Newtonsoft.Json;

namespace NetAffxServer
{
    /// <summary>
    /// FOLDER holds arrays.txt (name, display name, package, version, version date, tab-separated),
    /// a folder per package with its library files, and Thresholds_defaults, whose files every
    /// array lists.
    /// </summary>
    public class CatalogueServer
    {
        private const string ThresholdsFolder = "Thresholds_defaults";
        private readonly string _folder;
        private readonly HashSet<string> _accounts;
        private readonly TcpListener _listener;
        private readonly Dictionary<string, byte[]> _zips = new Dictionary<string, byte[]>();

        public CatalogueServer(string folder, int port, IEnumerable<string> accounts)
        {
            _folder = Path.GetFullPath(folder);
            _accounts = new HashSet<string>(accounts);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public string Url => "http://127.0.0.1:" + Port + "/";

        public void Start()
        {
            _listener.Start();
            Task.Run(() => Accept());
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    Task.Run(() => Answer(client));
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var request = (reader.ReadLine() ?? string.Empty).Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                if (request.Length < 2)
                    return;

                // A proxy is asked with an absolute URL, a server with a path.
                var target = new Uri(new Uri(Url), request[1]);
                var status = "200 OK";
                var type = "text/plain";
                byte[] body;
                lock (_zips)
                {
                    if (target.AbsolutePath == new Uri(NetAffxConstants.UrlApp).AbsolutePath)
                    {
                        var query = target.Query.TrimStart('?').Split('&')
                            .Select(p => p.Split(new[] { '=' }, 2))
                            .ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty);
                        string user, password;
                        if (query.TryGetValue("user", out user) && query.TryGetValue("password", out password) &&
                            _accounts.Contains(user + ":" + password))
                        {
                            type = NetAffxConstants.HeaderResponseType;
                            body = Encoding.UTF8.GetBytes(Catalogue());
                        }
                        else
                        {
                            status = "401 Unauthorized";
                            body = Encoding.ASCII.GetBytes("Wrong user or password.");
                        }
                    }
                    else if (_zips.TryGetValue(target.AbsolutePath, out body))
                    {
                        type = "application/zip";
                    }
                    else
                    {
                        body = Encoding.ASCII.GetBytes("NetAffx stand-in server");
                    }
                }

                var head = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n", status, type, body.Length));
                stream.Write(head, 0, head.Length);
                if (request[0] != "HEAD")
                    stream.Write(body, 0, body.Length);
            }
        }

        private string Catalogue()
        {
            _zips.Clear();
            var thresholds = Files(ThresholdsFolder, "Thresholds_defaults");
            var arrays = new Dictionary<string, object>();
            var lines = File.ReadAllLines(Path.Combine(_folder, "arrays.txt")).Where(l => l.Trim().Length > 0).ToList();
            for (var i = 0; i < lines.Count; i++)
            {
                var field = lines[i].Split('\t');
                arrays[(i + 1).ToString(CultureInfo.InvariantCulture)] = new
                {
                    name = field[0],
                    display = field[1],
                    package = field[2],
                    version = field[3],
                    version_date = field[4],
                    files = new[] { new[] { Files(field[2], "Library").Concat(thresholds).ToList() } }
                };
            }
            return JsonConvert.SerializeObject(arrays);
        }

        private List<object> Files(string package, string fileType)
        {
            var folder = Path.Combine(_folder, package);
            if (!Directory.Exists(folder))
                return new List<object>();

            return Directory.GetFiles(folder).OrderBy(f => f).Select(file =>
            {
                var name = Path.GetFileName(file);
                var content = File.ReadAllBytes(file);
                var zip = Zip(name, content);
                var path = "/zips/" + package + "/" + name + ".zip";
                _zips[path] = zip;
                return (object)new
                {
                    type = fileType,
                    name = name,
                    description = name,
                    size_actual = content.LongLength,
                    file_checksum = Md5(content),
                    size_compressed = zip.LongLength,
                    zip_checksum = Md5(zip),
                    compression_type = "zip",
                    path = new Uri(new Uri(Url), path).AbsoluteUri,
                    date = File.GetLastWriteTime(file).ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture)
                };
            }).ToList();
        }

        private static byte[] Zip(string name, byte[] content)
        {
            using (var memory = new MemoryStream())
            {
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
                using (var entry = archive.CreateEntry(name).Open())
                    entry.Write(content, 0, content.Length);
                return memory.ToArray();
            }
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return ArrayTypeInteragator.GetMd5Hash(md5.ComputeHash(data));
        }
    }
}
