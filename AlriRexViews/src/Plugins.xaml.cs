/*
 * Code-behind for a ResourceDictionary that filters text typed into its TextBoxes through
 * ApplicationViewModel.
 */
using AlriRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for Plugins.xaml
    /// </summary>
    public partial class Plugins : ResourceDictionary
    {
        public Plugins() : base()
        {
        }

        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            // Requires the sender to be a TextBox with a ToolTip, whose text is passed to the
            // validator.
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }
    }
}
