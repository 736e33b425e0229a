/*
 * Holds the email entered on the company single sign-on form, plus the room fields inherited from
 * the base context. It checks the email against the shared email pattern and publishes the outcome
 * through Error.
 */
namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Details for a Company SSO
    /// </summary>
    public class CompanySSOContext : LoginContainerContext
    {
        private string email;

        public CompanySSOContext()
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
                // Revalidates only once an error is showing, so the message clears as the user
                // corrects the text, but none appears before ValidateEmail is first called.
                if (!this.Error.Equals(string.Empty))
                {
                    this.ValidateEmail();
                }
            }
        }

        public bool ValidateEmail()
        {
            this.Error = string.Empty;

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
