/*
 * Collects a work email for company single sign-on, asks the REST API for an authorization URL for
 * the "company" provider and opens it in the browser; Cancel returns to PreLogin carrying the
 * pending room and invite ids so a join started earlier is not lost.
 */
using Fennodex.UI.NativeMethods;
using System.Windows;
using System.Windows.Controls;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for CompanySSO.xaml
    /// </summary>
    public partial class CompanySSO : UserControl
    {
        public CompanySSO()
        {
            InitializeComponent();
            DataContext = new CompanySSOContext();
        }

        public CompanySSOContext CompanySSOInfo
        {
            get { return (CompanySSOContext)DataContext; }
            set { DataContext = value; }
        }

        private async void Continue_Click(object sender, RoutedEventArgs e)
        {
            // A failed email check ends the click with no request sent.
            if (CompanySSOInfo.ValidateEmail())
            {
                RESTApi.SSOAuthResponse response = await RESTApi.SSOAuthorizationRequest("company", CompanySSOInfo.Email);
                if (response.Status == RESTApi.StatusCode.Success)
                {
                    BrowserLauncher.LaunchUrl(response.AuthURI);
                }
                else
                {
                    Controls.ToastPopup.Error("Invalid SSO request.", true, 3);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            var preLoginControl = new PreLogin();
            // Copying these three ids back keeps a pending room or invite join alive across the
            // back navigation.
            preLoginControl.PreLoginInfo.RoomHash = CompanySSOInfo.RoomHash;
            preLoginControl.PreLoginInfo.SpecialInviteId = CompanySSOInfo.SpecialInviteId;
            preLoginControl.PreLoginInfo.RoomId = CompanySSOInfo.RoomId;
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, preLoginControl, this);
        }
    }
}
