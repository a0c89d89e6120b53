using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RaceHub.Tests.Services
{
    /// <summary>
    /// The Azure blob container on this machine: azurite (tests/.tools, `npm ci --prefix tests/.tools`)
    /// on 127.0.0.1 with the given port and a temp folder, started in the background (it takes about two seconds to come up),
    /// stopped on Dispose.
    /// </summary>
    public sealed class AzuriteHost : IDisposable
    {
        // The emulator's published development account.
        public const string Account = "devstoreaccount1";
        private const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        private readonly Process _process;
        private readonly string _folder;
        public int Port { get; }
        public string ConnectionString => For(Port);

        /// <summary>The connection string of azurite on the given port; its blob endpoint ends with '/', as the program's own does.</summary>
        public static string For(int port) =>
            $"DefaultEndpointsProtocol=http;AccountName={Account};AccountKey={Key};BlobEndpoint=http://127.0.0.1:{port}/{Account}/;";

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; once stopped, another process may take it
            // before azurite binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public AzuriteHost(int port)
        {
            var tools = Path.Combine(TestPaths.RepoRoot, "tests", ".tools", "node_modules", "azurite", "dist", "src", "blob", "main.js");
            if (!File.Exists(tools))
                throw new InvalidOperationException("azurite is not installed: npm ci --prefix tests/.tools");
            Port = port;
            // A new folder for each host, so that runs never share blobs.
            _folder = Directory.CreateTempSubdirectory("racehub-azurite-").FullName;
            // azurite lives as long as this process holds the pipe of its watcher's input: when it closes (Dispose, or this
            // process ending in any way), the watcher stops azurite and removes its folder
            var start = new ProcessStartInfo("sh")
            {
                ArgumentList = { "-c", "node \"$@\" & read _; kill -9 $!; wait; rm -rf \"$RACEHUB_AZURITE_FOLDER\"", "azurite",
                    tools, "--blobHost", "127.0.0.1", "--blobPort", Port.ToString(), "--location", _folder, "--silent", "--skipApiVersionCheck", "--loose" },
                Environment = { ["RACEHUB_AZURITE_FOLDER"] = _folder },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // In the script "azurite" is $0 and the rest "$@", so node gets main.js and its
            // options; read returns on end of input, then node is killed and the folder removed.
            _process = Process.Start(start);
            // Output is read and discarded, so that full pipes never block azurite.
            _process.OutputDataReceived += (_, _) => { };
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>Waits until azurite answers on its port.</summary>
        public void WaitUntilUp()
        {
            // Up to 30 seconds; after that, or once the process has exited, the SocketException
            // goes to the caller.
            var until = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    // A new client on each try: one whose connect failed is not reused.
                    using var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException) when (DateTime.UtcNow < until && !_process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Closing the input ends the watcher's read, which stops azurite; it waits up to 5
            // seconds, and an already released process is ignored.
            try { _process.StandardInput.Close(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        }
    }

    public static class TestPaths
    {
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Walks up from the test binaries to the folder holding RaceHub.csproj.
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "RaceHub.csproj")))
                    dir = dir.Parent;
                return dir?.FullName ?? throw new InvalidOperationException("repo root not found");
            }
        }
    }
}
