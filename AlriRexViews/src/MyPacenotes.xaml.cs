/*
 * Code-behind for a ResourceDictionary that filters numeric text input, calls
 * UpdateMyPacenoteMapList on request, and opens the configured pacenotes folder in Explorer after
 * that same refresh, resolving relative paths against RBRRootPath from VELVETRAConfigData.Obj.
 */
using AlriRex.ViewModels;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for MyPacenotes.xaml
    /// </summary>
    public partial class MyPacenotes : ResourceDictionary
    {
        public MyPacenotes() : base()
        {
        }

        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }

        void OpenMyPacenotesFolder(object sender, RoutedEventArgs e)
        {
            // Bails out when the path is "disabled" in any letter case, "0", null or empty, or two
            // characters or shorter; the length test also guarantees that indexes 0 and 1 exist
            // below.
            if (string.Compare(VELVETRAConfigData.Obj.NGPMyPacenotesPath, "disabled", true) == 0
                || VELVETRAConfigData.Obj.NGPMyPacenotesPath == "0"
                || string.IsNullOrEmpty(VELVETRAConfigData.Obj.NGPMyPacenotesPath)
                || VELVETRAConfigData.Obj.NGPMyPacenotesPath.Length <= 2)
                return;

            VELVETRAConfigData.Obj.UpdateMyPacenoteMapList();

            string mypacenotesPath = VELVETRAConfigData.Obj.NGPMyPacenotesPath;

            // Without a drive colon at index 1 or a leading backslash the path counts as relative,
            // so "notes" becomes RBRRootPath + "\notes".
            if (mypacenotesPath[1] != ':' && mypacenotesPath[0] != '\\')
            {
                mypacenotesPath = VELVETRAConfigData.Obj.RBRRootPath + @"\" + mypacenotesPath;
            }

            if(Directory.Exists(mypacenotesPath))
            {
                var info = new ProcessStartInfo();
                info.FileName = "explorer.exe";
                // Quoting keeps a path with spaces as a single Explorer argument.
                info.Arguments = "\"" + mypacenotesPath + "\"";
                Process.Start(info);
            }
            else
            {
                MessageBox.Show("Warning. MyPacenote path does not exist. " + mypacenotesPath, "GalveVia_Launcher - MyPacenotes", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        void RefreshMyPacenotesFolder(object sender, RoutedEventArgs e)
        {
            VELVETRAConfigData.Obj.UpdateMyPacenoteMapList();
        }
    }
}
