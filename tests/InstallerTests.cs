using System.IO;
using System.Linq;
using GameReaderCommon;
using LFSReader;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The installer as the host creates it from LFSManager's attribute, on a game folder found
    /// through the registry key, which is restored afterwards.
    /// </summary>
    [Collection("registry")]
    public class InstallerTests
    {
        const string Key = @"Software\Live for Speed";

        static GameInstallStatus WithInstallPath(string path, System.Func<IGameInstallManager, GameInstallStatus> job)
        {
            var key = Registry.CurrentUser.CreateSubKey(Key);
            object old = key.GetValue(null);
            try
            {
                if (path == null)
                    key.DeleteValue("", false);
                else
                    key.SetValue(null, path);
                var type = ((GameInstallManagerAttribute)typeof(LFSManager).GetCustomAttributes(typeof(GameInstallManagerAttribute), false)[0]).Type;
                var installer = (IGameInstallManager)System.Activator.CreateInstance(type);
                ((GameInstallManagerBase)installer).UDPPort = 9999;
                return job(installer);
            }
            finally
            {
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
            var status = WithInstallPath(dir, installer =>
            {
                Assert.Equal(GameInstallStatus.NotInstalled, installer.GetInstallStatus());
                Assert.True(installer.ConfigureGame());
                Assert.True(installer.ConfigureGame());
                return installer.GetInstallStatus();
            });
            Assert.Equal(GameInstallStatus.Installed, status);
            var cfg = File.ReadAllLines(Path.Combine(dir, "cfg.txt"));
            Assert.Equal(new[] { "Game Version 0.7", "OutGauge Mode 2", "OutSim Port 10000" }, cfg.Take(3));
            Assert.Single(cfg, l => l.StartsWith("OutGauge Port"));
            Assert.Equal(new[] { "/say /insim 29999" }, File.ReadAllLines(Path.Combine(dir, "data", "script", "autoexec.lfs")));
        }

        [Fact]
        public void NoInstallPathIsUnknownAndAMissingSettingIsNotInstalled()
        {
            Assert.Equal(GameInstallStatus.Unknown, WithInstallPath(null, installer =>
            {
                Assert.False(installer.ConfigureGame());
                return installer.GetInstallStatus();
            }));
            string dir = GameFolder();
            Assert.Equal(GameInstallStatus.NotInstalled, WithInstallPath(dir, installer =>
            {
                installer.ConfigureGame();
                var cfg = Path.Combine(dir, "cfg.txt");
                File.WriteAllLines(cfg, File.ReadAllLines(cfg).Where(l => !l.StartsWith("OutSim Opts")));
                return installer.GetInstallStatus();
            }));
        }
    }
}
