using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace NanoConfig.Tests
{
    /// <summary>
    /// The vendor's update server and banner site as the program reaches them here: the stand-in server
    /// (stubs/UpdateServer) on a free port over a temporary copy of tests/data/server, and this process's web requests
    /// sent through it as http_proxy sends the program's.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>the server's folder (updates/, banners/)</summary>
        public string Folder { get; }

        readonly Process process;
        readonly IDisposable proxy;

        /// <param name="layFolder">changes the server's folder before it starts</param>
        public StandInServer(Action<string> layFolder = null)
        {
            // Each server gets its own folder under the temp path, so servers never share files.
            // Dispose deletes the folder.
            Folder = Path.Combine(Path.GetTempPath(), "nanoconfig-server-" + Guid.NewGuid().ToString("N"));
            UtilAbstract.CopyFileOrFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server"), Folder);
            // Runs before the process starts, so the server only ever sees the changed folder.
            layFolder?.Invoke(Folder);

            int port = FreePort();
            // Starts this process's own executable with UpdateServer.exe, then the folder and the
            // port, as arguments. The paths are quoted because they may contain spaces.
            ProcessStartInfo info = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
                "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer.exe") + "\" \"" + Folder + "\" " + port)
            { UseShellExecute = false, RedirectStandardOutput = true };
            process = Process.Start(info);
            // it says so once it listens
            Assert.StartsWith("Serving", process.StandardOutput.ReadLine());
            // Drains the rest of the server's output so it never blocks on a full pipe.
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            // The proxy is switched only once the server listens.
            proxy = Proxy(port);
        }

        /// <summary>the server stops answering</summary>
        public void Stop()
        {
            // Dispose calls Stop again after a test has stopped the server, so stopping twice does
            // nothing.
            if (process.HasExited) return;
            process.Kill();
            // Kill does not wait. Waiting here means the server no longer answers once Stop
            // returns.
            process.WaitForExit();
        }

        public void Dispose()
        {
            // The server is stopped before its folder is deleted.
            Stop();
            process.Dispose();
            proxy.Dispose();
            Directory.Delete(Folder, true);
        }

        /// <summary>sends this process's web requests through 127.0.0.1:port until disposed</summary>
        public static IDisposable Proxy(int port)
        {
            // Dispose restores the proxy found here, so nested proxies must be disposed in reverse
            // order.
            IWebProxy previous = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            return new Restore(() => WebRequest.DefaultWebProxy = previous);
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped again so the server
            // can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        sealed class Restore : IDisposable
        {
            readonly Action undo;
            public Restore(Action undo) { this.undo = undo; }
            public void Dispose() { undo(); }
        }
    }
}
