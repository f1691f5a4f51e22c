using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calranex.Pulse.Tests
{
    /// <summary>
    /// Runs the web service stand-in on a free loopback port and points the data library at it
    /// (PULSE_SERVICE_URL) before anything builds a data service. Every test that uses the
    /// container is in its collection, so the container is built after this.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly int Port = FreePort();
        public static readonly string Url = "http://127.0.0.1:" + Port + "/Service.svc";
        Process process;

        public StandIn()
        {
            Environment.SetEnvironmentVariable("PULSE_SERVICE_URL", Url);
            // The event logger writes here; the folder is Mono's stand-in for the event log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "pulse-tests-eventlog"));
            Start();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Start()
        {
            var info = new ProcessStartInfo("mono", "PulseService.exe 127.0.0.1 " + Port)
            {
                WorkingDirectory = Path.GetDirectoryName(typeof(StandIn).Assembly.Location),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(info);
            // Its log is read and dropped, so the pipe never fills.
            new Thread(() => { while (process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Stop();
            throw new TimeoutException("The service stand-in did not start.");
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit(10000);
        }

        public void Dispose()
        {
            Stop();
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandIn> { }
}
