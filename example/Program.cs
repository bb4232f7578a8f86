// The host program's part and no more: creates a game manager as the host does, polls it every
// 100 ms and prints what it reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using GameReaderCommon;
using LFSReader;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both the default culture for new threads and the current thread's culture are set to
            // invariant. This way int.Parse and the ToString calls in Format read and print
            // numbers the same way on any machine locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Every mode needs at least a game word and a port, so fewer than two arguments prints
            // the usage and exits with code 2.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe lfs|rbr PORT [SECONDS] [forward=HOST:PORT] [action=NAME]");
                Console.Error.WriteLine("       Example.exe lfs-install|lfs-configure PORT");
                return 2;
            }
            int port = int.Parse(args[1]);
            if (args[0] == "lfs-install" || args[0] == "lfs-configure")
            {
                // The installer type comes from the GameInstallManagerAttribute on LFSManager and
                // is built with its parameterless constructor. The cast to GameInstallManagerBase
                // is needed to set UDPPort, because IGameInstallManager has no port member.
                var type = typeof(LFSManager).GetCustomAttribute<GameInstallManagerAttribute>().Type;
                var installer = (IGameInstallManager)Activator.CreateInstance(type);
                ((GameInstallManagerBase)installer).UDPPort = port;
                // ConfigureGame runs before GetInstallStatus, so with lfs-configure the printed
                // status is the one after configuring.
                if (args[0] == "lfs-configure")
                    Console.WriteLine("ConfigureGame: " + installer.ConfigureGame());
                Console.WriteLine("GetInstallStatus: " + installer.GetInstallStatus());
                return 0;
            }
            int seconds = 10;
            string forward = null, action = null;
            // Every argument after the port is sorted by its prefix: "forward=" (8 characters) and
            // "action=" (7) are cut off, and anything else is parsed as seconds. For example, "5
            // action=X" gives seconds 5 and action "X"; a later argument of the same kind replaces
            // an earlier one.
            foreach (string arg in args.Skip(2))
            {
                if (arg.StartsWith("forward="))
                    forward = arg.Substring(8);
                else if (arg.StartsWith("action="))
                    action = arg.Substring(7);
                else
                    seconds = int.Parse(arg);
            }
            // A game word other than lfs or rbr exits with 2, the same code as a usage error.
            if (args[0] == "lfs")
                Run(new LFSManager(), port, seconds, forward, action);
            else if (args[0] == "rbr")
                Run(new RBRNGPManager(), port, seconds, forward, action);
            else
                return 2;
            return 0;
        }

        private static void Run<TData, TReader>(GameManagerBase<TData, TReader> manager, int port, int seconds, string forward, string action)
        {
            manager.UDPPort = port;
            if (forward != null)
            {
                string[] target = forward.Split(':');
                manager.UDPForwardTargets = new List<IPEndPoint>() { new IPEndPoint(IPAddress.Parse(target[0]), int.Parse(target[1])) };
            }
            Console.WriteLine("sample members: " + string.Join(", ", Members(manager.GetDataSample(), "")));
            // The handler is attached before Start so that no restart raised during polling is
            // missed.
            manager.SessionRestart += (sender, e) => Console.WriteLine("session restart");
            manager.Start();
            // seconds * 10 polls with a 100 ms sleep after each last about that many seconds plus
            // polling time; 10 seconds gives 100 polls.
            for (int i = 0; i < seconds * 10; i++)
            {
                StatusData<TData> status = manager.Poll();
                // The action runs once, at the first poll that returns data (a running game), and
                // is then cleared. First throws if no action has that key.
                if (status != null && action != null)
                {
                    Console.WriteLine("action " + action);
                    manager.GetGameActions().First(a => a.Key == action).Value();
                    action = null;
                }
                // Output is printed on every tenth poll, about once a second; i / 10 is the whole
                // seconds so far, and the values are printed sorted by name.
                if (i % 10 == 0)
                {
                    Console.WriteLine("--- " + (i / 10) + " s");
                    if (status == null)
                        Console.WriteLine("game not running");
                    else
                        foreach (var value in status.Values.OrderBy(v => v.Key))
                            Console.WriteLine(value.Key + "=" + Format(value.Value));
                }
                Thread.Sleep(100);
            }
            manager.Exit();
        }

        /// <summary>
        /// The names of the sample's members, structs and arrays of structs opened up.
        /// </summary>
        private static IEnumerable<string> Members(object value, string prefix)
        {
            var type = value.GetType();
            // Indexers are left out because reading them needs arguments. Both sequences are lazy,
            // so the values are read as the loop walks them.
            var members = type.GetFields().Select(f => (f.Name, f.GetValue(value)))
                .Concat(type.GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => (p.Name, p.GetValue(value))));
            foreach (var (name, member) in members)
            {
                // An array of non-primitive elements is opened element by element under
                // "name[i].". An array of primitives, such as float[], stays one name.
                if (member is Array array && !array.GetType().GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < array.Length; i++)
                        foreach (string inner in Members(array.GetValue(i), prefix + name + "[" + i + "]."))
                            yield return inner;
                }
                else if (member != null && member.GetType().IsValueType && !member.GetType().IsPrimitive && !member.GetType().IsEnum && member.GetType().Namespace != "System")
                {
                    foreach (string inner in Members(member, prefix + name + "."))
                        yield return inner;
                }
                else
                    yield return prefix + name;
            }
        }

        private static string Format(object value)
        {
            if (value == null)
                return "null";
            // Strings are tested before IEnumerable, because a string is a sequence of chars and
            // would otherwise print as a char list.
            if (value is string s)
                return s;
            if (value is IEnumerable list)
                return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
            // Host types such as FeedbackData are printed as {Name=value, ...}, with each property
            // formatted by the same rules.
            if (value.GetType().Namespace.StartsWith("GameReaderCommon"))
                return "{" + string.Join(", ", value.GetType().GetProperties().Select(p => p.Name + "=" + Format(p.GetValue(value)))) + "}";
            return value.ToString();
        }
    }
}
