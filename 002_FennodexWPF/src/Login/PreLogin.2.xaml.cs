/*
 * Serves as the first login step. It takes the user's email and sends them on to password login,
 * company SSO, a public identity provider's SSO, or joining by link. Whoever creates this panel
 * may set room data (hash, special invite id, room id). That data is copied into each following
 * panel, so the login still lands in that room.
 */
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Fennodex.UI.NativeMethods.RESTApi;
using StatusCode = Fennodex.UI.NativeMethods.RESTApi.StatusCode;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for PreLogin.xaml
    /// </summary>
    public partial class PreLogin : UserControl
    {
        public Configuration.ConnectionInfo connectionInfo { get; private set; }

        public PreLogin()
        {
            InitializeComponent();
             // The last logged-in email from the saved connection info prefills the email field.
             connectionInfo = Configuration.GetConnectionInfo();

            this.DataContext = new PreLoginContext
            {
                Email = connectionInfo.LastLoggedEmail
            };
        }

        /// <summary>
        /// Public so callers, such as the guest screen, can set room data before showing this
        /// panel.
        /// </summary>
        public PreLoginContext PreLoginInfo
        {
            get => DataContext as PreLoginContext;
            set => DataContext = value;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Only a valid email moves on, and the password panel receives the email together with
            // all room data.
            if (PreLoginInfo.ValidateEmail())
            {
                Login loginPanel = new Login();
                loginPanel.LoginInfo.Email = PreLoginInfo.Email;
                loginPanel.LoginInfo.RoomHash = PreLoginInfo.RoomHash;
                loginPanel.LoginInfo.SpecialInviteId = PreLoginInfo.SpecialInviteId;
                loginPanel.LoginInfo.RoomId = PreLoginInfo.RoomId;
                CustomCommands.TryExecute(CustomCommands.GoToLoginSection, loginPanel, this);
            }
        }

        private void JoinWithLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, new JoinWithLink(), this);
        }

        private async void Social_Click(object sender, RoutedEventArgs e)
        {
            Button s = sender as Button;
            // Each social button's Tag holds the identity-provider name that is sent with the
            // authorization request.
            string idp = s.Tag as string;

            SSOAuthResponse authResponse = await RESTApi.SSOAuthorizationRequest(idp, "");

            if (authResponse.Status == StatusCode.Success)
            {
                // On success, login continues in the browser at the returned authorization
                // address; this panel stays as it is.
                BrowserLauncher.LaunchUrl(authResponse.AuthURI);
            }
            else
            {
                ToastPopup.Error("Invalid SSO request.");
            }
        }

        private void Company_Click(object sender, RoutedEventArgs e)
        {
            CompanySSO companyPanel = new CompanySSO();
            companyPanel.CompanySSOInfo.Email = PreLoginInfo.Email;
            companyPanel.CompanySSOInfo.RoomHash = PreLoginInfo.RoomHash;
            companyPanel.CompanySSOInfo.SpecialInviteId = PreLoginInfo.SpecialInviteId;
            companyPanel.CompanySSOInfo.RoomId = PreLoginInfo.RoomId;
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, companyPanel, this);
        }
    }
}
