/*
 * Holds the password sign-in form's email, password, two-factor code and Processing flag. Setting
 * Password or Code2fa validates it at once and refreshes its error text. Email is a plain property
 * that neither notifies nor validates.
 */
using System.Security;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Logins the context.
    /// </summary>
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    public class LoginContext : LoginContainerContext
    {
        private SecureString password;
        private string code2fa;
        private bool processing;

        public LoginContext()
        {
            PasswordError = string.Empty;
            Code2faError = string.Empty;
            Processing = false;
        }

        public string Email { get; set; }

        public SecureString Password
        {
            get
            {
                return password;
            }

            set
            {
                password = value;
                this.OnPropertyChanged("Password");
                // Runs on every set, so clearing the password shows PasswordEmpty immediately.
                this.ValidatePassword();
            }
        }

        public string PasswordError { get; set; }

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

        public string Code2faError { get; set; }

        public string Code2fa
        {
            get
            {
                return code2fa;
            }

            set
            {
                code2fa = value;
                this.OnPropertyChanged("Code2fa");
                // The binding hears Code2fa and then Code2faError, in that order.
                this.ValidateCode2fa();
            }
        }

        public bool ValidateCode2fa()
        {
            bool isValid;
            // Any non-empty code passes, and its format is not checked here. Null or empty sets
            // TwoFactorEmpty and returns false.
            if (code2fa != null && code2fa.Length > 0)
            {
                Code2faError = string.Empty;
                isValid = true;
            }
            else
            {
                Code2faError = LoginResources.TwoFactorEmpty;
                isValid = false;
            }

            this.OnPropertyChanged("Code2faError");

            return isValid;
        }

        public bool ValidatePassword()
        {
            // Only the length is read, never the characters, so a SecureString of one or more
            // characters passes.
            if (password != null && password.Length > 0)
            {
                PasswordError = string.Empty;
            }
            else
            {
                PasswordError = LoginResources.PasswordEmpty;
            }

            this.OnPropertyChanged("PasswordError");

            // True exactly when no error text was set above.
            return PasswordError == string.Empty;
        }
    }
}
