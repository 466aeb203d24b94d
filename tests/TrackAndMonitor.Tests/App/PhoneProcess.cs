using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace TrackAndMonitor.Tests.App
{
    /// <summary>
    /// A program of this solution (the phone stand-in or the backend stand-in) run as the user runs it:
    /// its own process, lines in on standard input, printed lines collected.
    /// </summary>
    public sealed class PhoneProcess : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();
        private int _read;

        private PhoneProcess(string program, string arguments, string dataDir, int sdkInt = 33)
        {
            var start = new ProcessStartInfo("dotnet", $"{Path.Combine(System.AppContext.BaseDirectory, program)} {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = System.AppContext.BaseDirectory,
            };
            start.Environment["PHONE_DATA_DIR"] = dataDir;
            start.Environment["PHONE_SDK_INT"] = sdkInt.ToString();
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        /// <summary>The app on a phone (of that Android API level) whose data folder is dataDir (a new one when null).</summary>
        public static PhoneProcess StartPhone(string dataDir = null, int sdkInt = 33) =>
            new PhoneProcess("Phone.dll", "", dataDir ?? Directory.CreateTempSubdirectory("phone").FullName, sdkInt);

        /// <summary>The backend stand-in on a free port of this machine, with its data file or another.</summary>
        public static PhoneProcess StartBackend(out string url, string dataFile = null) => StartBackend(url = FreeUrl(), dataFile);

        /// <summary>The backend stand-in on the given address.</summary>
        public static PhoneProcess StartBackend(string url, string dataFile = null)
        {
            var backend = new PhoneProcess("Server.dll", $"--urls {url}" + (dataFile == null ? "" : $" --data {dataFile}"), null);
            backend.WaitFor("Now listening|Application started");
            return backend;
        }

        /// <summary>An address on this machine that nothing listens on yet.</summary>
        public static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();
            return url;
        }

        public void Send(string line) => _process.StandardInput.WriteLine(line);

        /// <summary>Waits for the next printed line (after the last one waited for) that matches; fails after the timeout.</summary>
        public string WaitFor(string pattern, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
            {
                lock (_lines)
                {
                    for (var i = _read; i < _lines.Count; i++)
                    {
                        if (Regex.IsMatch(_lines[i], pattern))
                        {
                            _read = i + 1;
                            return _lines[i];
                        }
                    }
                }
                Thread.Sleep(50);
            }
            lock (_lines)
                throw new TimeoutException($"no line matching '{pattern}' after:\n{string.Join("\n", _lines.Skip(_read))}");
        }

        /// <summary>The lines printed so far that have not been waited for.</summary>
        public IList<string> Unread()
        {
            lock (_lines) return _lines.Skip(_read).ToList();
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.Dispose();
        }
    }
}
