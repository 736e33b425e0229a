/*
 * Backs the guest login form with a display name and an email, each set through a notifying
 * property. Each is checked by its own Validate method and keeps its own error text instead of the
 * inherited Error. Processing is a notifying flag for binding.
 */
namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Represents the model for the guest login form.
    /// </summary>
    public class GuestLoginContext : LoginContainerContext
    {
        /// <summary>
        /// Backing field for the display name.
        /// </summary>
        private string displayName;

        /// <summary>
        /// Backing field for the email.
        /// </summary>
        private string email;

        /// <summary>
        /// Backing field showing if processsing.
        /// </summary>
        private bool processing;

        public GuestLoginContext()
        {
            DisplayNameError = string.Empty;
            EmailError = string.Empty;
        }

        public string DisplayNameError { get; set; }

        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
                this.OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Any non-empty name passes, and null or empty sets DisplayNameError. The error property
        /// has no notifying setter, so this explicit notification is what refreshes the form.
        /// </summary>
        public bool ValidateDisplayName()
        {
            if (!string.IsNullOrEmpty(DisplayName))
            {
                DisplayNameError = string.Empty;
            }
            else
            {
                DisplayNameError = LoginResources.DisplayNameEmpty;
            }

            this.OnPropertyChanged("DisplayNameError");
            return string.IsNullOrEmpty(DisplayNameError);
        }

        public string EmailError { get; set; }

        public string Email
        {
            get
            {
                return email;
            }

            set
            {
                email = value;
                this.OnPropertyChanged("Email");
            }
        }

        public bool ValidateEmail()
        {
            EmailError = string.Empty;
            if (string.IsNullOrEmpty(Email))
            {
                EmailError = LoginResources.EmailEmpty;
            }
            else if (!EmailValidationRule.IsValidEmail(Email))
            {
                EmailError = LoginResources.InvalidEmail;
            }

            this.OnPropertyChanged("EmailError");
            return string.IsNullOrEmpty(EmailError);
        }

        public bool Processing
        {
            get
            {
                return processing;
            }

            set
            {
                processing = value;
                this.OnPropertyChanged("Processing");
            }
        }
    }
}
