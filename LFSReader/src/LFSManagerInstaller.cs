using GameReaderCommon;
using Microsoft.Win32;
using SimHub.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LFSReader
{
    public class LFSManagerInstaller : GameInstallManagerBase, IGameInstallManager
    {
        /// <summary>
        /// Only the first line starting with prefix is replaced, so later lines with the same
        /// prefix stay as they were. If no line matches, the value is appended at the end. The test
        /// is plain StartsWith, so a prefix also matches any longer key that begins with it.
        /// </summary>
        public void Require(List<string> lines, string prefix, string actualValue)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].StartsWith(prefix))
                {
                    lines[i] = actualValue;
                    return;
                }
            }

            lines.Add(actualValue);
        }


        /// <summary>
        /// Returns false and writes nothing when the install path, cfg.txt or the autoexec file is
        /// missing.
        /// </summary>
        public bool ConfigureGame()
        {
            var configfilePath = GetConfigfilePath();
            var autoexecfilePath = GetAutoexecfilePath();
            if (File.Exists(configfilePath) && File.Exists(autoexecfilePath))
            {
                // Every Require call below edits this in-memory list, and the file changes only
                // through the single write after the last call.
                var lines = File.ReadAllLines(configfilePath).ToList();

                Require(lines, "OutGauge Mode", "OutGauge Mode 2");
                Require(lines, "OutGauge Delay", "OutGauge Delay 1");
                Require(lines, "OutGauge IP", "OutGauge IP 127.0.0.1");
                // OutSim gets the next port: for example, a UDPPort of 63392 gives OutGauge Port
                // 63392 and OutSim Port 63393.
                Require(lines, "OutGauge Port", "OutGauge Port " + UDPPort);
                Require(lines, "OutGauge ID", "OutGauge ID 0");

                Require(lines, "OutSim Mode", "OutSim Mode 1");
                Require(lines, "OutSim Delay", "OutSim Delay 1");
                Require(lines, "OutSim IP", "OutSim IP 127.0.0.1");
                Require(lines, "OutSim Port", "OutSim Port " + (UDPPort + 1));
                Require(lines, "OutSim Opts", "OutSim Opts 1ff");
                Require(lines, "OutSim ID", "OutSim ID 0");

                File.WriteAllLines(configfilePath, lines);

                var autoexecLines = File.ReadAllLines(autoexecfilePath).ToList();

                // The prefix and the value are the same text, so a line that is already present is
                // rewritten unchanged and a missing one is appended.
                Require(autoexecLines, "/say /insim 29999", "/say /insim 29999");
                File.WriteAllLines(autoexecfilePath, autoexecLines);

                return true;
            }
            return false;
        }

        public GameInstallStatus GetInstallStatus()
        {
            try
            {
                string configfilePath = GetConfigfilePath();
                string autoexecfilePath = GetAutoexecfilePath();
                // When no install path is found, both paths are null and File.Exists reports them
                // as absent, so this branch also covers Live for Speed not being found and returns
                // Unknown.
                if (File.Exists(configfilePath) && File.Exists(autoexecfilePath))
                {
                    var autoexeLines = File.ReadAllLines(autoexecfilePath);
                    var cfgData = File.ReadAllText(configfilePath);

                    // These are substring checks on the whole cfg.txt text, so each value can sit
                    // anywhere in the file. The autoexec line, by contrast, must match exactly
                    // after trimming.
                    return (cfgData.Contains("OutGauge Mode 2")

                            && cfgData.Contains("OutGauge Port " + UDPPort)
                            && cfgData.Contains("OutGauge IP 127.0.0.1")
                            && cfgData.Contains("OutGauge Delay 1")

                            && cfgData.Contains("OutSim Mode 1") &&
                            cfgData.Contains("OutSim Delay 1") &&
                            cfgData.Contains("OutSim IP 127.0.0.1") &&
                            cfgData.Contains("OutSim Port " + (UDPPort + 1)) &&
                            cfgData.Contains("OutSim ID 0") &&
                            cfgData.Contains("OutSim Opts 1ff") &&
                            autoexeLines.Any(i => i.Trim() == "/say /insim 29999")) ? GameInstallStatus.Installed : GameInstallStatus.NotInstalled;
                }

                return GameInstallStatus.Unknown;
            }
            catch (Exception err)
            {
                Current.Error(err.ToString());
                return GameInstallStatus.ConfigurationError;
            }
        }

        private static string GetConfigfilePath()
        {
            var installPath = GetInstallPath();
            if (installPath == null)
            {
                return null;
            }
            return Path.Combine(installPath, "cfg.txt");
        }

        private static string GetAutoexecfilePath()
        {
            var installPath = GetInstallPath();
            if (installPath == null)
            {
                return null;
            }
            return Path.Combine(installPath, "data\\script\\autoexec.lfs");
        }

        private static string GetInstallPath()
        {
            // GetValue(null) reads the key's default (unnamed) value. If the first key or its
            // value is missing, the second key is tried, and null is returned when neither gives a
            // string.
            var k = Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed");
            var installPath = k?.GetValue(null) as string;
            k?.Close();
            if (installPath == null)
            {
                var k2 = Registry.CurrentUser.OpenSubKey(@"Software\Live for Speed (2)");
                installPath = k2?.GetValue(null) as string;
                k2?.Close();
            }

            return installPath;
        }
    }
}
