/*
 * The port is picked once in the constructor and kept across Restart, so proxies built earlier
 * still point at the relaunched server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KactusBridge.Tests
{
    /// <summary>
    ///     Starts the stand-in application server with mono on a free loopback port, and ends it afterwards.
    /// </summary>
    public class AppServerFixture : IDisposable
    {
        private Process server;

        public AppServerFixture()
        {
            Port = FreePort();
            Start();
        }

        public int Port { get; }

        public static int FreePort()
        {
            // Port 0 makes the OS choose an unused port, and stopping the listener at once frees
            // it for the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        private void Start()
        {
            var exe = Path.Combine(AppContext.BaseDirectory,
                "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");
            var info = new ProcessStartInfo("mono", Path.GetFullPath(exe) + " " + Port) {RedirectStandardOutput = true};
            server = Process.Start(info);
            // This blocks until the server prints its first line, so tests start only after its
            // host is open. A closed output or any other text throws.
            var line = server.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("Escuchando"))
                throw new InvalidOperationException("AppServer: " + line);
        }

        public void Dispose()
        {
            // Waiting for the exit lets the old process release the port before Restart starts a
            // new one on it.
            server.Kill();
            server.WaitForExit();
        }
    }
}
