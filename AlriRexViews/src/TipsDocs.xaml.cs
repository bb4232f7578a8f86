/*
 * Resource-dictionary code-behind holding a numeric-only text filter for its TextBoxes.
 */
using AlriRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for TipsDocs.xaml
    /// </summary>
    public partial class TipsDocs : ResourceDictionary
    {
        public TipsDocs() : base()
        {
        }

        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            // Inverting the validator's result into Handled stops further handling of rejected
            // characters.
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }
    }
}
