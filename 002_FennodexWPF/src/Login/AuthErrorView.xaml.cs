/*
 * Shows an authentication error with a title and detail text supplied by the caller. Its button
 * returns the user to the dashboard or, failing that, to the login screen.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Login
{
    public partial class AuthErrorView : System.Windows.Controls.UserControl
    {
        public AuthErrorView(string title, string detail)
        {
            InitializeComponent();

            this.Title.Text = title;
            this.Detail.Text = detail;
        }

       private void BackToHome_Click(object sender, RoutedEventArgs e)
        {
            // Falls back to login when no handler accepts GoToDashboard.
            if(CustomCommands.GoToDashboard.CanExecute(null, null))
            {
                CustomCommands.GoToDashboard.Execute(null, null);
            }
            else
            {
                CustomCommands.GoToLogin.Execute(null, null);
            }
        }
    }
}
