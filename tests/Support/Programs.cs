/*
 * Runs the server program and the device program as child `dotnet` processes and drives them from
 * the tests. `ServerProcess.Start` binds the server to a free loopback port, then polls
 * `stub/data` until the server answers; `Data` reads the same endpoint later. `DeviceProcess`
 * sends commands on standard input and splits standard output into screens, each ending at a
 * prompt line `> `. An output handler and `ReadScreen` share a buffer, a lock and a read position,
 * so `Screen` always holds the latest screen. `Dispose` kills each process tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace FacilityManager.Tests.Support
{
    /// <summary>
    /// The server stand-in, started for a test on a free port of 127.0.0.1.
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        private readonly Process process;

        public string Url { get; }

        private ServerProcess(Process process, string url)
        {
            this.process = process;
            Url = url;
        }

        public static ServerProcess Start(params string[] args)
        {
            // Port 0 lets the OS choose a free port. The listener is stopped right after its port
            // is read, so the server program can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            var info = Programs.Dotnet("Server.Stub.dll");
            info.ArgumentList.Add("--urls");
            info.ArgumentList.Add(url);
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            var server = new ServerProcess(Process.Start(info), url);
            // Both redirected streams are read so the pipes keep draining. No handler is attached,
            // so the server's lines are dropped.
            server.process.BeginOutputReadLine();
            server.process.BeginErrorReadLine();
            using var client = new HttpClient();
            // Up to 200 tries with 100 ms sleeps, about 20 s plus request time. Any exception
            // counts as not ready yet, including the one a non-success status raises.
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    client.GetAsync(url + "stub/data").Result.EnsureSuccessStatusCode();
                    return server;
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                }
            }
            // The process is killed before throwing, so a failed start leaves no server running.
            server.Dispose();
            throw new InvalidOperationException("The server stand-in did not start.");
        }

        /// <summary>
        /// Everything the server holds now, with what the app uploaded.
        /// </summary>
        public JObject Data()
        {
            using var client = new HttpClient();
            return JObject.Parse(client.GetStringAsync(Url + "stub/data").Result);
        }

        public void Dispose()
        {
            Programs.Stop(process);
        }
    }

    /// <summary>
    /// The device program with the app, driven through its console as a person would type. Each device
    /// has an app folder of its own unless one is handed in (a second start of the same install).
    /// </summary>
    public sealed class DeviceProcess : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// Every standard-output line, each followed by `\n`; `outputLock` guards it together with
        /// `screenStart`.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        private readonly object outputLock = new object();
        /// <summary>
        /// Index in `output` where the next unread screen begins.
        /// </summary>
        private int screenStart;

        public string AppDirectory { get; }

        public string Screen { get; private set; }

        private DeviceProcess(Process process, string appDirectory)
        {
            this.process = process;
            AppDirectory = appDirectory;
        }

        public static DeviceProcess Start(ServerProcess server, string appDirectory = null)
        {
            // Without a folder handed in, each device gets a fresh temporary app folder.
            appDirectory ??= Directory.CreateTempSubdirectory("fm-app-").FullName;
            var info = Programs.Dotnet("Device.dll");
            info.RedirectStandardInput = true;
            info.Environment["FM_APP_DIR"] = appDirectory;
            // With a null server, `FM_SERVER_URL` is not set for the device.
            if (server != null)
                info.Environment["FM_SERVER_URL"] = server.Url;
            var device = new DeviceProcess(Process.Start(info), appDirectory);
            device.process.OutputDataReceived += (s, e) =>
            {
                // Null `Data` marks the end of the stream and is not appended.
                if (e.Data == null)
                    return;
                lock (device.outputLock)
                {
                    device.output.Append(e.Data).Append('\n');
                    // Wakes `ReadScreen`, which may be waiting on the same lock.
                    Monitor.PulseAll(device.outputLock);
                }
            };
            device.process.BeginOutputReadLine();
            device.process.BeginErrorReadLine();
            // Consumes the startup screen so `Screen` is set before any command.
            device.ReadScreen();
            return device;
        }

        /// <summary>
        /// Types one command and returns the screen the device shows after it.
        /// </summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            return ReadScreen();
        }

        /// <summary>
        /// Looks again (an empty line) until the screen shows the text, for work the app finishes in the
        /// background.
        /// </summary>
        public string WaitFor(string text, int seconds = 30)
        {
            // The current screen is checked first, so text already shown returns without typing
            // anything. On timeout, the last screen is returned and no exception is thrown.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text) && DateTime.UtcNow < until)
            {
                Thread.Sleep(500);
                Do("");
            }
            return Screen;
        }

        /// <summary>
        /// The number of the first screen line that holds the text, as the device numbers its items.
        /// </summary>
        public int Item(string text)
        {
            // Group 1 is the number in brackets; group 2 runs to the next `[` or line end.
            // Example: `[1] Lobby [2] Room A` with `Item("Room")` returns 2.
            foreach (Match match in Regex.Matches(Screen, @"\[(\d+)\]([^\[\n]*)"))
            {
                if (match.Groups[2].Value.Contains(text))
                    return int.Parse(match.Groups[1].Value);
            }
            throw new InvalidOperationException("No item shows \"" + text + "\" on the screen:\n" + Screen);
        }

        private string ReadScreen()
        {
            lock (outputLock)
            {
                var until = DateTime.UtcNow.AddSeconds(120);
                while (true)
                {
                    string text = output.ToString();
                    // Looks for a prompt line. Example: output `Menu\n> \n` with `screenStart` 0
                    // finds 4, so `Screen` is `Menu\n` and `screenStart` becomes 8, just past the
                    // prompt.
                    int end = text.IndexOf("\n> \n", screenStart, StringComparison.Ordinal);
                    // An empty screen, where the prompt starts at `screenStart` with no newline
                    // before it. With `screenStart` 8, `end` is 7, so `Screen` is empty and
                    // `screenStart` becomes 11.
                    if (end < 0 && text.Length - screenStart >= 3 && text.Substring(screenStart).StartsWith("> \n"))
                        end = screenStart - 1;
                    if (end >= 0)
                    {
                        Screen = text.Substring(screenStart, end + 1 - screenStart);
                        screenStart = end + 4;
                        return Screen;
                    }
                    // After exit or 120 s, the rest of the output is returned without moving
                    // `screenStart`, so the next read sees that text again.
                    if (process.HasExited || DateTime.UtcNow > until)
                    {
                        Screen = text.Substring(screenStart);
                        return Screen;
                    }
                    // Waiting releases the lock so the handler can append. The 500 ms limit
                    // rechecks exit and the deadline even when no output arrives.
                    Monitor.Wait(outputLock, 500);
                }
            }
        }

        public void Dispose()
        {
            Programs.Stop(process);
        }
    }

    internal static class Programs
    {
        internal static ProcessStartInfo Dotnet(string dll)
        {
            // Runs the dll with `dotnet exec`, using its runtime config and deps files from the
            // test output folder. For example, `Device.dll` uses `Device.runtimeconfig.json` and
            // `Device.deps.json`.
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.ArgumentList.Add("exec");
            info.ArgumentList.Add("--runtimeconfig");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, Path.ChangeExtension(dll, ".runtimeconfig.json")));
            info.ArgumentList.Add("--depsfile");
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, Path.ChangeExtension(dll, ".deps.json")));
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            return info;
        }

        internal static void Stop(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    // Kills the whole process tree, then waits up to 5 s for it to end.
                    process.Kill(true);
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            // Reached even after the exception is ignored, so every stopped process is disposed.
            process.Dispose();
        }
    }
}
