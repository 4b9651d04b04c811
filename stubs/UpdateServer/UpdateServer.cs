// Stands in for the vendor's update server (download.php?prog=NAME&req=ver|md5|file) and its banner site (/banners/...),
// which cannot be reached here. Run: mono UpdateServer.exe FOLDER [PORT]; it listens on 127.0.0.1 (port 8089 by default)
// and the program reaches it through http_proxy, so request lines come in proxy form and the host is ignored.
//   FOLDER/updates/NAME   answers prog=NAME: req=md5 the MD5 of NAME, req=file NAME itself as application/octet-stream,
//                         req=ver its version: for a .app_zip the CFBundleShortVersionString of the zip's
//                         *.app/Contents/Info.plist, for any other file the first line of NAME.ver beside it.
//   FOLDER/banners/...    answers /banners/... as files.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace UpdateServer
{
    static class Program
    {
        const string DownloadPath = "/downloads/software/download.php";
        static string root;

        static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: mono UpdateServer.exe FOLDER [PORT]");
                return 1;
            }
            root = Path.GetFullPath(args[0]);
            int port = args.Length > 1 ? Int32.Parse(args[1]) : 8089;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", root, port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine();
                    if (requestLine == null)
                        return;
                    while (!String.IsNullOrEmpty(reader.ReadLine())) { }   // headers are not needed

                    string[] parts = requestLine.Split(' ');
                    string target = parts.Length > 1 ? parts[1] : "/";
                    int status = Answer(stream, parts[0], target);
                    Console.WriteLine("{0:HH:mm:ss} {1} {2} -> {3}", DateTime.Now, parts[0], target, status);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0:HH:mm:ss} error: {1}", DateTime.Now, ex.Message);
                }
            }
        }

        static int Answer(Stream stream, string method, string target)
        {
            // proxy form "http://host/path?query": drop scheme and host
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                target = target.IndexOf('/', 7) < 0 ? "/" : target.Substring(target.IndexOf('/', 7));
            int q = target.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            string query = q < 0 ? "" : target.Substring(q + 1);
            bool head = method == "HEAD";

            if (path == DownloadPath)
            {
                string file = Local("updates", Param(query, "prog"));
                if (file == null)
                    return Text(stream, 404, "Unknown program", head);
                switch (Param(query, "req"))
                {
                    case "ver":
                        string version = Version(file);
                        return version == null ? Text(stream, 404, "No version", head) : Text(stream, 200, version, head);
                    case "md5":
                        return Text(stream, 200, Md5(file), head);
                    case "file":
                        return Send(stream, 200, "application/octet-stream", File.ReadAllBytes(file), head);
                }
                return Text(stream, 400, "Unknown request", head);
            }
            string banner = path.StartsWith("/banners/") ? Local("banners", path.Substring(9)) : null;
            if (banner != null)
                return Send(stream, 200, ContentType(banner), File.ReadAllBytes(banner), head);
            return Text(stream, 404, "Not found", head);
        }

        static string Param(string query, string name)
        {
            Match m = Regex.Match("&" + query, "&" + name + "=([^&]*)");
            return m.Success ? Uri.UnescapeDataString(m.Groups[1].Value) : null;
        }

        // the existing file under FOLDER/dir that name points to, or null (also for names leading out of the folder)
        static string Local(string dir, string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;
            string baseDir = Path.Combine(root, dir) + "/";
            string file = Path.GetFullPath(Path.Combine(baseDir, name));
            return file.StartsWith(baseDir) && File.Exists(file) ? file : null;
        }

        static string Version(string file)
        {
            if (file.EndsWith(".app_zip"))
            {
                using (ZipArchive zip = ZipFile.OpenRead(file))
                    foreach (ZipArchiveEntry entry in zip.Entries)
                        if (entry.FullName.EndsWith(".app/Contents/Info.plist"))
                            using (StreamReader sr = new StreamReader(entry.Open()))
                            {
                                Match m = Regex.Match(sr.ReadToEnd(), @"<key>CFBundleShortVersionString</key>\s*<string>\s*([^<]*?)\s*</string>");
                                return m.Success ? m.Groups[1].Value : null;
                            }
                return null;
            }
            if (!File.Exists(file + ".ver"))
                return null;
            using (StreamReader sr = new StreamReader(file + ".ver"))
                return (sr.ReadLine() ?? "").Trim();
        }

        static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(file))
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
        }

        static string ContentType(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            return ext == ".xml" ? "text/xml" : ext == ".png" ? "image/png" : ext == ".gif" ? "image/gif"
                : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : "application/octet-stream";
        }

        static int Text(Stream stream, int status, string text, bool head)
        {
            return Send(stream, status, "text/plain", Encoding.ASCII.GetBytes(text + "\r\n"), head);
        }

        static int Send(Stream stream, int status, string contentType, byte[] body, bool head)
        {
            string reason = status == 200 ? "OK" : status == 404 ? "Not Found" : "Bad Request";
            byte[] header = Encoding.ASCII.GetBytes(String.Format(
                "HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                status, reason, contentType, body.Length));
            stream.Write(header, 0, header.Length);
            if (!head)
                stream.Write(body, 0, body.Length);
            stream.Flush();
            return status;
        }
    }
}
