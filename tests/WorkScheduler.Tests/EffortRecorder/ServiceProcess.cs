/*
 * Starts EffortRecorderService.dll from the test output folder with dotnet on a free loopback
 * port. It waits for the service's first output line, and exposes a connection string aimed at
 * that port. Dispose kills the process if it is still running, then releases it.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace WorkScheduler.Tests.EffortRecorder
{
    /// <summary>
    /// The EffortRecorder service stand-in (stubs/EffortRecorderService), started on a free local
    /// port and ended with the test.
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        private readonly Process process_;

        public ServiceProcess()
        {
            // Port 0 lets the operating system choose a free port; the probe is stopped again so
            // the service can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The port is passed as the only argument after the dll path, which is quoted so paths
            // with spaces stay one argument.
            process_ = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "EffortRecorderService.dll")}\" {Port}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            // Blocks until the service writes its first line; a null line, from a process that
            // ended without output, throws as well.
            var line = process_.StandardOutput.ReadLine();
            if (line?.StartsWith("Listening") != true)
                throw new InvalidOperationException("The EffortRecorder service did not start: " + line);
        }

        public int Port { get; }

        public string ConnectionString => $"Data Source=127.0.0.1:{Port};Initial Catalog=http;User ID=;Password=";

        public void Dispose()
        {
            if (!process_.HasExited)
                process_.Kill();
            process_.Dispose();
        }
    }
}
