// Stand-in for the games (LFS and RBR): it plays the game's part for the plug-in, from the values
// given as key=value on the command line or typed on standard input while it runs. It is not the
// game: it only sends what the game would send, built from those values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace GameStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "lfs-install")
            {
                InstallLfs(args[1]);
                return 0;
            }
            if (args.Length < 2 || (args[0] != "lfs" && args[0] != "rbr"))
            {
                Console.Error.WriteLine("usage: GameStandIn.exe lfs|rbr PORT [SECONDS] key=value... [-- HOST.exe ARGS...]");
                Console.Error.WriteLine("       GameStandIn.exe lfs-install DIR");
                return 2;
            }
            int port = int.Parse(args[1]);
            int split = Array.IndexOf(args, "--");
            var own = split < 0 ? args.Skip(2) : args.Skip(2).Take(split - 2);
            int seconds = 10;
            var values = new Values();
            foreach (string arg in own)
            {
                if (!values.Set(arg))
                    seconds = int.Parse(arg);
            }
            IGame game = args[0] == "lfs" ? (IGame)new LfsGame(port, values) : new RbrGame(port, values);
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    values.Set(line.Trim());
            }) { IsBackground = true };
            reader.Start();
            var feeder = new Thread(() =>
            {
                for (int i = 0; i < seconds * 10; i++)
                {
                    game.Send();
                    Thread.Sleep(100);
                }
                game.Dispose();
            });
            feeder.Start();
            if (split >= 0)
            {
                // Mono shares named memory only inside one process, so the host runs here.
                string host = Path.GetFullPath(args[split + 1]);
                var domain = AppDomain.CreateDomain("host", null, new AppDomainSetup() { ApplicationBase = Path.GetDirectoryName(host) });
                int rc = domain.ExecuteAssembly(host, args.Skip(split + 2).ToArray());
                Environment.Exit(rc);
            }
            feeder.Join();
            return 0;
        }

        /// <summary>
        /// What the game's installer does: a game folder with OutGauge and OutSim switched off,
        /// registered as the install path.
        /// </summary>
        static void InstallLfs(string dir)
        {
            dir = Path.GetFullPath(dir);
            Directory.CreateDirectory(Path.Combine(dir, "data", "script"));
            File.WriteAllLines(Path.Combine(dir, "cfg.txt"), new[]
            {
                "Game Version 0.7F",
                "OutSim Mode 0", "OutSim Delay 1", "OutSim IP 127.0.0.1", "OutSim Port 0", "OutSim ID 0", "OutSim Opts 0",
                "OutGauge Mode 0", "OutGauge Delay 1", "OutGauge IP 127.0.0.1", "OutGauge Port 0", "OutGauge ID 0"
            });
            File.WriteAllText(Path.Combine(dir, "data", "script", "autoexec.lfs"), "");
            Registry.CurrentUser.CreateSubKey(@"Software\Live for Speed").SetValue(null, dir);
            Console.WriteLine("installed in " + dir);
        }
    }

    public interface IGame : IDisposable
    {
        /// <summary>
        /// Sends one round of data (every 100 ms).
        /// </summary>
        void Send();
    }

    /// <summary>
    /// The values the packets are built from; what is not given is 0.
    /// </summary>
    public class Values
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Raised with the key of each value typed while the game runs.
        /// </summary>
        public event Action<string> Changed;

        public bool Set(string line)
        {
            int eq = line.IndexOf('=');
            if (eq <= 0)
                return false;
            string key = line.Substring(0, eq);
            lock (values)
                values[key] = line.Substring(eq + 1);
            Changed?.Invoke(key);
            return true;
        }

        public string Text(string key)
        {
            lock (values)
                return values.TryGetValue(key, out string v) ? v : "";
        }

        public bool Has(string key) => Text(key) != "";

        /// <summary>
        /// A number; for a wheel i, "key" + i wins over "key", which sets all four.
        /// </summary>
        public float this[string key, int wheel = -1]
        {
            get
            {
                string v = wheel >= 0 && Has(key + wheel) ? Text(key + wheel) : Text(key);
                return v == "" ? 0 : float.Parse(v, CultureInfo.InvariantCulture);
            }
        }
    }
}
