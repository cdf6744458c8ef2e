/*
 * Starts the server script once for every test class in the server collection, waits for its ready
 * line, and then posts forms to it over HTTP. xUnit builds one ServerHost through ServerCollection
 * and disposes it after the collection's tests. The captured standard output and standard error of
 * the script feed both the start-up failure message and Logged's polling.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AppMobile.Server.Tests
{
    /// <summary>The real host, started once per test run: server/run.sh on two free loopback ports.</summary>
    public sealed class ServerHost : IDisposable
    {
        private readonly Process _run;
        private readonly StringBuilder _log = new StringBuilder();
        private readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        public string Url { get; }

        public ServerHost()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "server", "run.sh"))) dir = Path.GetDirectoryName(dir);
            int port = FreePort(), fcgi = FreePort();
            var psi = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string a in new[] { Path.Combine(dir, "server", "run.sh"), port.ToString(), fcgi.ToString() }) psi.ArgumentList.Add(a);
            psi.Environment["SKIP_BUILD"] = "1";
            var ready = new TaskCompletionSource<bool>();
            _run = new Process { StartInfo = psi };
            // The first stdout line that starts with "AppMobile server:" marks the server as
            // ready; TrySetResult lets later matching lines pass without throwing.
            _run.OutputDataReceived += (s, e) => { Log(e.Data); if (e.Data != null && e.Data.StartsWith("AppMobile server:")) ready.TrySetResult(true); };
            _run.ErrorDataReceived += (s, e) => Log(e.Data);
            _run.Start();
            // Reading starts only after Start, and the handlers are attached before it, so no
            // early output is missed.
            _run.BeginOutputReadLine();
            _run.BeginErrorReadLine();
            if (!ready.Task.Wait(TimeSpan.FromSeconds(60))) throw new InvalidOperationException("the server did not start:\n" + _log);
            Url = "http://127.0.0.1:" + port + "/ams.ashx";
        }

        /// <summary>
        /// Output and error events can arrive on different threads, so appends are locked; a null
        /// line marks the end of a stream and is skipped.
        /// </summary>
        private void Log(string line) { if (line != null) lock (_log) _log.AppendLine(line); }

        /// <summary>Whether the server's log (where the database stand-in writes each statement it is given) shows text within a few seconds.</summary>
        public bool Logged(string text)
        {
            // Up to 50 checks 100 ms apart, about five seconds; the first check runs before any
            // sleep.
            for (int i = 0; i < 50; i++, System.Threading.Thread.Sleep(100))
                lock (_log) if (_log.ToString().Contains(text)) return true;
            return false;
        }

        /// <summary>
        /// Port 0 makes the system pick a free loopback port, and the listener is stopped so run.sh
        /// can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Posts a form to handler c's method m, as the app does, and gives the answer's JSON text.</summary>
        public string Text(string c, string m, params (string, string)[] form)
        {
            var content = new FormUrlEncodedContent(Array.ConvertAll(form, f => new System.Collections.Generic.KeyValuePair<string, string>(f.Item1, f.Item2)));
            // c and m travel in the query string, and the form fields travel in the body; .Result
            // blocks until the answer arrives.
            HttpResponseMessage r = _http.PostAsync(Url + "?c=" + c + "&m=" + m, content).Result;
            string body = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, body);
            return body;
        }

        public JObject Call(string c, string m, params (string, string)[] form) => JObject.Parse(Text(c, m, form));

        public void Dispose()
        {
            _http.Dispose();
            if (_run.HasExited) return;
            Process.Start("bash", new[] { "-c", "kill -TERM " + _run.Id }).WaitForExit(); // run.sh stops nginx and Mono on TERM
            // Waits up to 15 seconds after TERM, then kills the whole process tree.
            if (!_run.WaitForExit(15000)) _run.Kill(true);
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerHost> { }
}
