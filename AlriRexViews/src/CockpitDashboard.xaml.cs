/*
 * Code-behind for a ResourceDictionary supplying one handler that rejects typed text failing
 * ApplicationViewModel's numeric check.
 */
using AlriRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for CockpitDashboard.xaml
    /// </summary>
    public partial class CockpitDashboard : ResourceDictionary
    {
        public CockpitDashboard() : base()
        {
        }


        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            // The ToolTip text goes to the validator, so every TextBox wired to this handler needs
            // a ToolTip.
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }

    }
}
