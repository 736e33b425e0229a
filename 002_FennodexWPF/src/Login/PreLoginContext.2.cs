/*
 * Holds the email and description for the pre-login form. It checks the email with the shared
 * pattern and reports the outcome through the inherited Error property.
 */
namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Details for a preLogin
    /// </summary>
    public class PreLoginContext : LoginContainerContext
    {
        private string email;
        private string description;

        public PreLoginContext()
        {
            this.Error = string.Empty;
        }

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
                // Revalidates only while an error is showing, so a corrected address clears the
                // message as it is typed, but a first mistake waits for ValidateEmail.
                if (!this.Error.Equals(string.Empty))
                {
                    this.ValidateEmail();
                }
            }
        }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
                this.OnPropertyChanged("Description");
            }
        }

        public bool ValidateEmail()
        {
            this.Error = string.Empty;

            // Null or empty gives EmailEmpty and the next check is skipped, so only a non-empty
            // address reaches the pattern; for example, "a@b" gives InvalidEmail.
            if (this.Email == null || this.Email.Equals(string.Empty))
            {
                this.Error = LoginResources.EmailEmpty;
            }

            if (this.Email != null && !this.Email.Equals(string.Empty) && !EmailValidationRule.IsValidEmail(Email))
            {
                this.Error = LoginResources.InvalidEmail;
            }

            this.OnPropertyChanged("Error");
            return this.Error == string.Empty;
        }
    }
}
