/*
 * Resource-dictionary code-behind whose one handler blocks text that ApplicationViewModel rejects.
 */
using AlriRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for Screen.xaml
    /// </summary>
    public partial class Screen : ResourceDictionary
    {
        public Screen() : base()
        {
        }

        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            // The validator sees the new characters, the existing box text and the ToolTip string;
            // a rejection marks the event handled.
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }
    }
}
