using AlriRex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlriRex.Views
{
    /// <summary>
    /// Interaction logic for MiveRel.xaml
    /// </summary>
    public partial class MiveRel : ResourceDictionary
    {
        public MiveRel() : base()
        {
        }

        /// <summary>
        /// PasswordBox.Password is not a bindable property, so each change is copied by hand; the
        /// DataContext must be a MiveRelViewModel.
        /// </summary>
        void VELVETRAUserPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            (passwordBox.DataContext as MiveRelViewModel).VELVETRAUserPwd = passwordBox.Password;
        }
        /// <summary>
        /// A rejected keystroke is cancelled by marking the event handled before the text reaches
        /// the box.
        /// </summary>
        void TextInputNumericOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !ApplicationViewModel.IsValidTextInputNumericOnly(e.Text, (sender as TextBox).Text, (sender as TextBox).ToolTip.ToString());
        }
    }
}
