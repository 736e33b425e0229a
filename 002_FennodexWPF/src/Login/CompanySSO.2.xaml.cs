/*
 * Handles the company single sign-on form. Continue checks the email in the bound context, asks
 * the REST API for an SSO authorization URI and opens that URI in the browser. Cancel returns to
 * the pre-login screen and carries over the pending room hash, special invite and room ID so that
 * a join in progress is kept.
 */
using Fennodex.UI.NativeMethods;
using System;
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
            this.DataContext = new CompanySSOContext();
        }

        public CompanySSOContext CompanySSOInfo
        {
            get { return (CompanySSOContext)this.DataContext; }
            set { this.DataContext = value; }
        }

        private async void Continue_Click(object sender, RoutedEventArgs e)
        {
            // No request is sent when validation fails.
            if (CompanySSOInfo.ValidateEmail())
            {
                var response = await RESTApi.SSOAuthorizationRequest("company", CompanySSOInfo.Email);
                if (response.Status == RESTApi.StatusCode.Success)
                {
                    BrowserLauncher.LaunchUrl(response.AuthURI);
                }
                else
                {
                    // Every non-success status shows this same toast, and none of the response's
                    // details are shown.
                    WPF.Controls.ToastPopup.Error("Invalid SSO request.", true, 3);
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            var preLogin = new PreLogin();
            preLogin.PreLoginInfo.RoomHash = CompanySSOInfo.RoomHash;
            preLogin.PreLoginInfo.SpecialInviteId = CompanySSOInfo.SpecialInviteId;
            preLogin.PreLoginInfo.RoomId = CompanySSOInfo.RoomId;

            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, preLogin, this);
        }
    }
}
