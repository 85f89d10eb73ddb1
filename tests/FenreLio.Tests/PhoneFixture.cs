using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AndroidStandIn;
using FenreLio.Device;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>One phone for the whole test run (the app's statics, Ioc and AppLk, live once per process),
    /// talking to the server replacement started on a free local port.</summary>
    public class PhoneFixture : IDisposable
    {
        readonly string _ServerDll;
        readonly int _Port;
        Process _Server;
        public Phone Phone { get; } = new Phone { Settle = TimeSpan.FromSeconds(5) };
        public string FirstScreen { get; }

        public PhoneFixture()
        {
            // Port 0 lets the system pick a free port. The listener is stopped so the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var bin = new DirectoryInfo(AppContext.BaseDirectory);   // tests/FenreLio.Tests/bin/CONFIG/net10.0
            // Five parents up from the output folder is the repository root. The server is taken
            // from the same configuration and framework folders.
            _ServerDll = Path.Combine(bin.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "Server.dll");
            StartServer();
            // Set before the phone starts the app.
            Environment.SetEnvironmentVariable("FENRELIO_SERVER_URL", "http://127.0.0.1:" + _Port + "/");
            // A fresh home folder per run, deleted in Dispose.
            FirstScreen = Phone.Start(Path.Combine(Path.GetTempPath(), "fenrelio-tests-" + Guid.NewGuid().ToString("N")), true);
        }

        /// <summary>Back to the start screen (launching the app again if it was left).</summary>
        public void ToStart()
        {
            // At most ten backs. It stops early if the app closed (no current activity).
            for (int i = 0; i < 10 && Host.CurrentActivity != null && !(Host.CurrentActivity is FenreLio.Droid.GroStartActivity); i++)
                Phone.Do("back");
            if (Host.CurrentActivity == null)
                Host.Launch();
            Assert.IsType<FenreLio.Droid.GroStartActivity>(Host.CurrentActivity);
            // An account left logged in is logged out through the drawer, as a user would.
            if (AppLk.AccountManager.CurrentAccount != null)
            {
                Phone.Do("tap buttonPersonalArea");
                Phone.Do("menu nav_main_exit");
                Phone.Do("tap Да");
            }
        }

        /// <summary>From the start screen into the personal area.</summary>
        public string LogIn(string number, string password)
        {
            Phone.Do("tap buttonPersonalArea");
            Phone.Do("type etLogin " + number);
            Phone.Do("type etPassword " + password);
            return Phone.Do("ime etPassword");
        }

        /// <summary>A new server process: its state is seeded anew, so the sessions it gave out before are gone.</summary>
        public void StartServer()
        {
            // Output is redirected and read asynchronously so a full pipe cannot block the server.
            _Server = Process.Start(new ProcessStartInfo("dotnet", "\"" + _ServerDll + "\" --urls http://127.0.0.1:" + _Port) { RedirectStandardOutput = true });
            _Server.BeginOutputReadLine();
            // Waits up to 100 × 100 ms = 10 s for the port to accept. It returns even if it never
            // does.
            for (int i = 0; i < 100 && !Listens(_Port); i++)
                System.Threading.Thread.Sleep(100);
        }

        public void StopServer()
        {
            _Server.Kill();
            // The old process must be gone before a new one binds the same port.
            _Server.WaitForExit();
        }

        static bool Listens(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            StopServer();
            try { Directory.Delete(Phone.Home, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// xUnit builds one PhoneFixture for all classes in the "phone" collection and runs their tests
    /// one after another.
    /// </summary>
    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture> { }
}
