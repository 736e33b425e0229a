using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using Jitsi.WPFCalls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static Fennodex.UI.NativeMethods.RESTApi;
using StatusCode = Fennodex.UI.NativeMethods.RESTApi.StatusCode;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for AuthErrorView.xaml
    /// </summary>
    public partial class AuthErrorView : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first because it creates the named Title and Detail
        /// elements.
        /// </summary>
        public AuthErrorView(string title, string detail)
        {
            InitializeComponent();
            Title.Text = title;
            Detail.Text = detail;
        }

        /// <summary>
        /// Move the user to the dashboard, or to the login screen when the dashboard is not available.
        /// </summary>
        private void BackToHome_Click(object sender, RoutedEventArgs e)
        {
            if (CustomCommands.GoToDashboard.CanExecute(null, null))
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
