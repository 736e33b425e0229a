using System.ComponentModel;

namespace Fennodex.WPF.Account
{
    /// <summary>
    /// Context object for <see cref="Settings"/>. Encapsulates settings (currently only including the display name and 2fa
    /// settings)
    /// </summary>
    public class SettingsContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SettingsContext()
        {
            // Starts empty rather than null so a binding shows no error until a name is validated.
            DisplayNameError = string.Empty;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Whether the account is a guest account or not
        /// </summary>
        private bool isUserGuest;

        /// <summary>
        /// The current 2fa enabled status
        /// </summary>
        private bool isTwoFactorVerified;

        /// <summary>
        /// An indicator of whether the user logged in with a password. Used to determine whether to display the "Change password" option in settings.
        /// </summary>
        private bool didUserLogInWithPassword;

        /// <summary>
        /// The current display name
        /// </summary>
        private string displayName;

        /// <summary>
        /// The display name error if there is one
        /// </summary>
        public string DisplayNameError
        {
            // This has no change notification of its own; ValidateDisplayName raises it after
            // every write.
            get;
            set;
        }

		/// <summary>
		/// The current display name.
		/// </summary>
		public string DisplayName
        {
            get { return displayName; }

			set
            {
				displayName = value;
				OnPropertyChanged("DisplayName");
				// Every assignment revalidates, so setting null or an empty name shows the
				// empty-name error at once.
				ValidateDisplayName();
			}
		}

		/// <summary>
        /// The current 2fa enabled status.
        /// </summary>
		public bool TwoFactorAuthActivated {
            get { return isTwoFactorVerified; }
            set
            {
                isTwoFactorVerified = value;
                OnPropertyChanged("TwoFactorAuthActivated");
                // The button text is derived from this flag, so its change must be announced too
                // or the label goes stale.
                OnPropertyChanged("TwoFactorAuthButtonText");
            }
        }

        /// <summary>
        /// The text for the 2fa toggle switch. This changes depending on whether the account is currently 2fa-protected or not
        /// </summary>
        public string TwoFactorAuthButtonText {
			get { if (TwoFactorAuthActivated == true) { return "Deactivate 2-step verification"; } else return "Activate 2-step verification"; }
        }

        /// <summary>
        /// An indicator of whether the user logged in with a password or not. This changes how the "change password" option in settings is displayed (e.g, does it appear or not)
        /// </summary>
        public bool DidUserLogInWithPassword
        {
            get { return didUserLogInWithPassword; }
            set { didUserLogInWithPassword = value; OnPropertyChanged("DidUserLogInWithPassword"); }
        }

        /// <summary>
        /// Whether this is a guest account or not
        /// </summary>
        public bool IsUserGuest
        {
            get { return isUserGuest; }
            set { isUserGuest = value; OnPropertyChanged("IsUserGuest"); }
        }

        /// <summary>
        /// Raised when a property changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks whether the display name is valid or not
        /// </summary>
        /// <returns>True if the name is valid, false otherwise</returns>
        public bool ValidateDisplayName()
        {
            bool ret;

            // Only length is checked, so a name of only spaces counts as valid and clears the
            // error.
            if (displayName != null && displayName.Length > 0)
            {
                DisplayNameError = string.Empty;
                ret = true;
            }
            else
            {
                DisplayNameError = SettingsResources.DisplayNameEmpty;
                ret = false;
            }

            // Raised on both outcomes because DisplayNameError is an auto-property that cannot
            // notify by itself.
            OnPropertyChanged("DisplayNameError");
            return ret;
        }
    }
}
