/*
 * Code-behind for a ResourceDictionary; its handler checks each text input against
 * ApplicationViewModel's numeric rule.
 */
using AlriRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for Telemetry.xaml
    /// </summary>
    public partial class Telemetry : ResourceDictionary
    {
        public Telemetry() : base()
        {
        }

        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            // Handled becomes true only when validation fails, so accepted input continues
            // normally.
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }
    }
}
