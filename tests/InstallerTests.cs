/*
 * Runs the example console program against a throwaway game folder and checks the status lines it
 * prints and the files it edits. Example points the current user's Live for Speed registry default
 * value at the folder, or removes it, captures console output around Main, and restores both the
 * console and the earlier registry value even when an assertion fails. GameFolder builds the
 * minimal tree the installer reads: a cfg.txt with three settings and an empty
 * data/script/autoexec.lfs.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The installer as the example (the host's part) creates it from LFSManager's attribute, on a
    /// game folder found through the registry key, which is restored afterwards.
    /// </summary>
    public class InstallerTests
    {
        /// <summary>
        /// Runs the example with the install path set (null: none) and returns what it printed.
        /// </summary>
        static string[] Example(string installPath, params string[] args)
        {
            var key = Registry.CurrentUser.CreateSubKey(@"Software\Live for Speed");
            // GetValue(null) reads the key's default value; it is kept so the finally block can
            // put it back, or delete the default value if there was none.
            object old = key.GetValue(null);
            var output = new StringWriter();
            var console = System.Console.Out;
            try
            {
                if (installPath == null)
                    key.DeleteValue("", false);
                else
                    key.SetValue(null, installPath);
                System.Console.SetOut(output);
                // Main must return 0 in every case tested, even with no install path, so the
                // outcome is judged only from the printed lines.
                Assert.Equal(0, global::Example.Program.Main(args));
                return output.ToString().Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            }
            finally
            {
                System.Console.SetOut(console);
                if (old == null)
                    key.DeleteValue("", false);
                else
                    key.SetValue(null, old);
            }
        }

        static string GameFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "data", "script"));
            File.WriteAllLines(Path.Combine(dir, "cfg.txt"), new[] { "Game Version 0.7", "OutGauge Mode 0", "OutSim Port 1" });
            File.WriteAllText(Path.Combine(dir, "data", "script", "autoexec.lfs"), "");
            return dir;
        }

        [Fact]
        public void ConfigureGameWritesTheSettingsOnceAndSaysInstalled()
        {
            string dir = GameFolder();
            // Before any configure run the untouched cfg.txt reads as NotInstalled, and
            // lfs-install prints nothing but that status line.
            Assert.Equal(new[] { "GetInstallStatus: NotInstalled" }, Example(dir, "lfs-install", "9999"));
            Example(dir, "lfs-configure", "9999");
            // A second configure run still reports True, and the checks below show nothing was
            // appended twice: one OutGauge Port line and a single autoexec line.
            Assert.Equal(new[] { "ConfigureGame: True", "GetInstallStatus: Installed" }, Example(dir, "lfs-configure", "9999"));
            var cfg = File.ReadAllLines(Path.Combine(dir, "cfg.txt"));
            Assert.Equal(new[] { "Game Version 0.7", "OutGauge Mode 2", "OutSim Port 10000" }, cfg.Take(3));
            Assert.Single(cfg, l => l.StartsWith("OutGauge Port"));
            Assert.Equal(new[] { "/say /insim 29999" }, File.ReadAllLines(Path.Combine(dir, "data", "script", "autoexec.lfs")));
        }

        [Fact]
        public void NoInstallPathIsUnknownAndAMissingSettingIsNotInstalled()
        {
            Assert.Equal(new[] { "ConfigureGame: False", "GetInstallStatus: Unknown" }, Example(null, "lfs-configure", "9999"));
            string dir = GameFolder();
            Example(dir, "lfs-configure", "9999");
            var cfg = Path.Combine(dir, "cfg.txt");
            // Removing only the OutSim Opts line written by the configure run is enough to turn
            // the status back to NotInstalled.
            File.WriteAllLines(cfg, File.ReadAllLines(cfg).Where(l => !l.StartsWith("OutSim Opts")));
            Assert.Equal(new[] { "GetInstallStatus: NotInstalled" }, Example(dir, "lfs-install", "9999"));
        }
    }
}
