/*
 * Test helpers that find the repository root, hand out fresh temporary folders, lay out the
 * program in a temporary folder that becomes the current directory, and run a local python3 HTTP
 * server whose address is written into the program's ServerUrl setting. Repo locates the root by
 * walking up from the test binary's folder. ProgramFolder and StandInServer are disposable, so a
 * using block restores the current directory and deletes the layout, or kills the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// MainModel is static: its events, settings and the current folder are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RennoNia.Tests
{
    internal static class Repo
    {
        /// <summary>
        /// Static field initializers run in textual order, so Root must stay above Server, which is
        /// built from it.
        /// </summary>
        public static readonly string Root = Find(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string Server = Path.Combine(Root, "stubs", "server");

        private static string Find(string folder)
        {
            // Walks up one folder per call until a folder holding stubs/server turns up. The
            // trailing separator is trimmed because GetDirectoryName("/a/b/") returns "/a/b", the
            // same folder, while GetDirectoryName("/a/b") returns "/a".
            return Directory.Exists(Path.Combine(folder, "stubs", "server")) ? folder : Find(Path.GetDirectoryName(folder.TrimEnd('/', '\\')));
        }

        public static string NewTempFolder()
        {
            // A GUID in "N" format gives 32 hex digits with no hyphens, so repeated runs never
            // share a folder. The caller owns the folder and must delete it.
            string folder = Path.Combine(Path.GetTempPath(), "RennoNia.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// The program's layout in a temporary folder: Common\Languages with the shipped English file,
    /// optionally a stub Common\UnZipSfx.exe, and bin as the current folder.
    /// </summary>
    internal sealed class ProgramFolder : IDisposable
    {
        public static readonly byte[] SfxStub = { 0x4D, 0x5A, 0x53, 0x46, 0x58 };
        public readonly string Root = Repo.NewTempFolder();
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the current
        /// directory before the constructor changes it.
        /// </summary>
        private readonly string previousFolder = Environment.CurrentDirectory;

        public ProgramFolder(bool withSfxStub = true)
        {
            string languages = Path.Combine(Root, "Common", "Languages");
            Directory.CreateDirectory(languages);
            File.Copy(Path.Combine(Repo.Root, "Common", "Languages", "StrUI_1033.ini"), Path.Combine(languages, "StrUI_1033.ini"));
            if (withSfxStub)
            {
                File.WriteAllBytes(Path.Combine(Root, "Common", "UnZipSfx.exe"), SfxStub);
            }
            Directory.CreateDirectory(Path.Combine(Root, "bin"));
            // The current directory changes only after every file is in place. If the copy above
            // fails, the previous current directory is kept.
            Environment.CurrentDirectory = Path.Combine(Root, "bin");
        }

        /// <summary>
        /// CreateDirectory does nothing for an existing folder, so calling this twice with the same
        /// name returns the same path.
        /// </summary>
        public string Folder(string name)
        {
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            // The previous folder is restored first, so the tree being deleted is no longer the
            // current directory.
            Environment.CurrentDirectory = previousFolder;
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The stand-in download server (python3's http.server) on a free loopback port, with the
    /// program's ServerUrl pointed at it.
    /// </summary>
    internal sealed class StandInServer : IDisposable
    {
        private readonly Process process;

        public StandInServer(string folder)
        {
            int port = FreePort();
            process = Process.Start(new ProcessStartInfo("python3",
                "-m http.server " + port + " --bind 127.0.0.1 --directory \"" + folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            // Both streams are redirected and read asynchronously with empty handlers. This drains
            // and discards the server's log output, so a full pipe cannot stall it.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            // Polls by connecting, up to 101 attempts 100 ms apart (about 10 seconds). Once tries
            // reaches 100, the last SocketException is rethrown.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException)
                {
                    if (tries == 100) throw;
                    Thread.Sleep(100);
                }
            }
            // The program is pointed at the server only after it accepts connections.
            PointProgramAt("http://127.0.0.1:" + port);
        }

        public static void PointProgramAt(string url)
        {
            Properties.Settings.Default["ServerUrl"] = url;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port. Stop releases it so the server can bind it, and
            // nothing holds it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            // Waiting for exit makes sure the process is gone and its port is freed before the
            // next test starts.
            process.WaitForExit();
        }
    }
}
