using System;
using System.Collections.ObjectModel;
using System.IO;

namespace AlriRex.ViewModels
{
    /// <summary>
    /// The launcher's settings, one shared instance.
    /// </summary>
    public class VELVETRAConfigData
    {
        public static VELVETRAConfigData Obj { get; } = new VELVETRAConfigData();

        /// <summary>
        /// The game's root folder; the launcher runs from it.
        /// </summary>
        public string RBRRootPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// The MyPacenotes folder, absolute or relative to RBRRootPath; empty, "0" or "disabled"
        /// turns it off.
        /// </summary>
        public string NGPMyPacenotesPath { get; set; } = "";

        /// <summary>
        /// The names of the map folders in the MyPacenotes folder.
        /// </summary>
        public ObservableCollection<string> MyPacenoteMapList { get; } = new ObservableCollection<string>();

        public void UpdateMyPacenoteMapList()
        {
            MyPacenoteMapList.Clear();
            string path = NGPMyPacenotesPath;
            if (string.IsNullOrEmpty(path) || path == "0" || string.Compare(path, "disabled", true) == 0)
                return;
            // A relative path is joined to the root path, as OpenMyPacenotesFolder does.
            if (!Path.IsPathRooted(path))
                path = Path.Combine(RBRRootPath, path);
            if (!Directory.Exists(path))
                return;
            foreach (string map in Directory.GetDirectories(path))
                MyPacenoteMapList.Add(Path.GetFileName(map));
        }
    }
}
