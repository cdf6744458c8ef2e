using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppMobile.Tests
{
    /// <summary>The backend stand-in, started once per test run on a free loopback port with its own data file.</summary>
    public sealed class Backend : IDisposable
    {
        readonly Process process;
        readonly StringBuilder log = new StringBuilder();
        public string Url { get; }

        public Backend()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "AppMobile.sln"))) dir = dir.Parent;
            string config = AppContext.BaseDirectory.Contains($"{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}") ? "Release" : "Debug";
            string dll = Path.Combine(dir.FullName, "stubs", "BackendApi", "bin", config, "net10.0", "BackendApi.dll");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetDirectoryName(dll), RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var a in new[] { dll, "--urls", Url }) start.ArgumentList.Add(a);
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(200))
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) when (DateTime.UtcNow < until && !process.HasExited) { }
                catch (SocketException) { throw new InvalidOperationException($"BackendApi did not start at {Url}:\n{Log}"); }
            }
        }

        public string Log { get { lock (log) return log.ToString(); } }

        /// <summary>The app started on a new phone stand-in against this backend.</summary>
        public Phone.Phone Launch(string version = "1.0.0")
        {
            Environment.SetEnvironmentVariable("APPMOBILE_API_URL", Url);
            var phone = new Phone.Phone(version);
            phone.Start();
            return phone;
        }

        /// <summary>Types the user name and password on the login page and taps Login.</summary>
        public static void LogIn(Phone.Phone phone, string user, string password)
        {
            phone.Do("type UserName " + user);
            phone.Do("type Password " + password);
            phone.Do("tap btnLogin");
        }

        /// <summary>The app started and logged in as <paramref name="user"/> (the menu, or the terms for a user who has not accepted them).</summary>
        public Phone.Phone LogIn(string user = "lmartin", string password = "guide1")
        {
            var phone = Launch();
            LogIn(phone, user, password);
            return phone;
        }

        /// <summary>The app logged in as <paramref name="user"/>, with the menu's <paramref name="menuButton"/> tapped.</summary>
        public Phone.Phone Open(string menuButton, string user = "lmartin", string password = "guide1")
        {
            var phone = LogIn(user, password);
            phone.Do("tap " + menuButton);
            return phone;
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill(true);
            process.Dispose();
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<Backend> { }
}
