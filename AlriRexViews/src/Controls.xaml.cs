/*
 * Resource-dictionary code-behind with a single handler that lets typed text through only when
 * ApplicationViewModel accepts it.
 */
using AlriRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for Controls.xaml
    /// </summary>
    public partial class Controls : ResourceDictionary
    {
        public Controls() : base()
        {
        }


        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            // A false validation result sets Handled, stopping further processing of the typed
            // characters.
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }

    }
}
