using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlnoVel.Tests.Canvas
{
    /// <summary>
    /// Starts the service stand-in for a test class as stubs/start.sh does, and runs canvas scripts
    /// through stubs/start.sh against it.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        private readonly Process _server;

        public string BaseUri { get; }

        /// <summary>The running test's output, which a failing test shows: Run writes each canvas run to it.</summary>
        public ITestOutputHelper Output { get; set; }

        public ServiceFixture() : this(null)
        {
        }

        /// <summary>Starts the service stand-in on a seed file other than stubs/Server/seed.json.</summary>
        protected ServiceFixture(string seed)
        {
            int port = FreePort();
            var stubs = Path.Combine(Root, "stubs");
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{stubs}/Server/bin/Debug/net10.0/Server.dll\" {port} \"{seed ?? stubs + "/Server/seed.json"}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _server.BeginErrorReadLine();
            while (!(_server.StandardOutput.ReadLine() ?? throw new InvalidOperationException("server ended")).Contains("listening")) { }
            BaseUri = "http://127.0.0.1:" + port;
        }

        /// <summary>
        /// Runs the canvas with one command a line; configHome keeps the signed-in session between
        /// runs (a new folder each call when null).
        /// </summary>
        public string Run(string script, string configHome = null)
        {
            var start = new ProcessStartInfo("bash", $"\"{Root}/stubs/start.sh\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["ALNOVEL_BASE_URI"] = BaseUri;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = configHome ?? NewConfigHome();
            using (var canvas = Process.Start(start))
            {
                var output = canvas.StandardOutput.ReadToEndAsync();
                var errors = canvas.StandardError.ReadToEndAsync();
                canvas.StandardInput.Write(script.Replace("\r", ""));
                canvas.StandardInput.Close();
                if (!canvas.WaitForExit(300000))
                {
                    canvas.Kill();
                }
                var printed = output.Result + errors.Result;
                Output?.WriteLine($"canvas script:\n{script}\ncanvas printed:\n{printed}");
                return printed;
            }
        }

        /// <summary>
        /// What the last run of a command printed, from the command up to the next one.
        /// </summary>
        public static string Step(string output, string command)
        {
            int start = output.LastIndexOf("\n> " + command + "\n") + 3, end = output.IndexOf("\n> ", start);
            return output.Substring(start, (end < 0 ? output.Length : end) - start);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewConfigHome() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "alnovel-" + Guid.NewGuid())).FullName;

        public void Dispose()
        {
            if (!_server.HasExited)
            {
                _server.Kill();
            }
        }

        private static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "AlnoVel.slnx")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }
}
