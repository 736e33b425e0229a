/*
 * Backs the account settings view. SettingsContext loads the display name and two-step
 * verification state through the native GraphQL client and validates the name, while Settings
 * wires focus and button handlers to client calls and reports outcomes with toasts. The Settings
 * constructor installs the context as DataContext and runs Initialize before InitializeComponent.
 * If loading the name throws, the exception is logged, CorrectlyInitialized stays false and the
 * XAML content is never built. Native calls returning an int treat 0 as success.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Account
{
    public class SettingsContext : System.ComponentModel.INotifyPropertyChanged
    {
        public SettingsContext()
        {
            DisplayNameError = string.Empty;
            // Assigning through the property raises events for both the flag and the button text,
            // though no handler is attached yet at this point.
            TwoFactorAuthActivated = GraphQL.GraphQLClient_IsTwoFactorVerified();
        }

        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { 
                displayName = value;
                OnPropertyChanged("DisplayName");
                // Every assignment revalidates, so DisplayNameError tracks the current text,
                // including the value loaded in Initialize.
                ValidateDisplayName();
            }
        }

        private bool isTwoFactorVerified;
        public bool TwoFactorAuthActivated {
            get { return isTwoFactorVerified; }
            set
            {
                isTwoFactorVerified = value;
                OnPropertyChanged("TwoFactorAuthActivated");
                // The button label is derived from this flag, so it is re-announced.
                OnPropertyChanged("TwoFactorAuthButtonText");
            } 
        }

        public string TwoFactorAuthButtonText
        {
            get
            {
                if (TwoFactorAuthActivated)
                {
                    return "Deactivate 2-step verification";
                }
                else
                    return "Activate 2-step verification";

            }
        }

        /// <summary>
        /// This has no notification of its own; ValidateDisplayName raises the change event for it
        /// after setting it.
        /// </summary>
        public string DisplayNameError { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public bool Initialize()
        {
            try
            {
                // Any exception from the native read or the string conversion is caught below and
                // becomes a false return instead of reaching the constructor.
                DisplayName = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetDisplayName(), true);
                return true;
            }
            catch(Exception e)
            {
                Logger.Error(e.ToString());
                return false;
            }
        }

        public bool ValidateDisplayName()
        {
            bool returnValue;

            // Only null and zero length fail, so a name of spaces alone passes. Example: "" sets
            // the LoginResources.DisplayNameEmpty message and returns false.
            if (displayName != null && displayName.Length > 0)
            {
                DisplayNameError = String.Empty;
                returnValue = true;
            }
            else
            {
                DisplayNameError = Login.LoginResources.DisplayNameEmpty;
                returnValue = false;
            }

            OnPropertyChanged("DisplayNameError");

            return returnValue;
        }

        private void OnPropertyChanged(string name)
        {
            // Copies the delegate first so that a handler removed between the check and the call
            // cannot leave a null to invoke.
            var handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }


    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        public bool CorrectlyInitialized = false;
        public Settings()
        {
            // The context becomes DataContext before the XAML is loaded, so bindings created by
            // InitializeComponent find it.
            SettingsInfo = new SettingsContext();
            CorrectlyInitialized = SettingsInfo.Initialize();

            if (CorrectlyInitialized)
                InitializeComponent();
        }

        public SettingsContext SettingsInfo
        {
            get { return this.DataContext as SettingsContext; }
            set { this.DataContext = value; }
        }

        private void DisplayName_LostFocus(object sender, RoutedEventArgs e)
        {
            SettingsInfo.ValidateDisplayName();
        }

        private void PasswordReset_Click(object sender, RoutedEventArgs e)
        {
            int result = GraphQL.GraphQLClient_ResetPassword("", "");
            // 0 is the only result treated as success; any other code shows the generic error.
            if (result == 0)
            {
                ToastPopup.Success("Please check your email for instructions on how to reset your password", true, 3.0);
            }
            else
            { 
                ToastPopup.Error("Something went wrong", true, 3.0);
            }
        }

        private void TwoFactorAuth_Click(object sender, RoutedEventArgs e)
        {
            // The current flag chooses between deactivation and activation. If the chosen email
            // call returns false, neither success branch matches and the error toast shows. The
            // flag itself is not changed here.
            if (SettingsInfo.TwoFactorAuthActivated && GraphQL.GraphQLClient_SendTwoFactorDeactivationEmail())
            {
                ToastPopup.Success("Please check your email for instructions on how to deactivate 2-step verification", true, 3.0);
            }
            else if (!SettingsInfo.TwoFactorAuthActivated && GraphQL.GraphQLClient_SendTwoFactorActivationEmail())
            {
                ToastPopup.Success("Please check your email for instructions on how to activate 2-step verification", true, 3.0);
            }
            else
            {
                ToastPopup.Error("Something went wrong", true, 3.0);
            }
        }

        private void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Display name
            if (SettingsInfo.ValidateDisplayName())
            {
                // This runs only after validation passes, so an empty name is never sent. A
                // validation failure shows no toast and leaves the message to the bound
                // DisplayNameError.
                int result = GraphQL.GraphQLClient_UpdateProfile(SettingsInfo.DisplayName);
                if (result == 0)
                {
                    // Looks up the element named MenuBar in the parent's name scope and refreshes
                    // its context so the new name shows there. If nothing of that type is found,
                    // the refresh is skipped.
                    var menuBar = ((FrameworkElement)this.Parent).FindName("MenuBar") as Controls.MenuBar;
                    if (menuBar != null)
                    {
                        menuBar.MenuContext.Refresh();
                    }

                    ToastPopup.Success("Display name updated successfully", true, 3.0);
                }
                else
                {
                    ToastPopup.Error("Something went wrong", true, 3.0);
                }
            }
        }
    }
}
