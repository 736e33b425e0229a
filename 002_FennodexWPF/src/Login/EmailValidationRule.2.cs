using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Validation rule for the login form.
    /// </summary>
    public class EmailValidationRule : ValidationRule
    {
        private static Regex emailValidator = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Validates the string to be an email address.
        /// </summary>
        /// <param name="value">The user input.</param>
        /// <param name="cultureInfo">The thread's culture information.</param>
        /// <returns>A validation result.</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A non-string value becomes null and is reported as empty, the same as blank input.
            string email = value as string;
            if (string.IsNullOrWhiteSpace(email))
            {
                return new ValidationResult(false, LoginResources.EmailEmpty);
            }
            else if (IsValidEmail(email))
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, LoginResources.InvalidEmail);
        }

        /// <summary>
        /// Returns false instead of throwing, including for null input, which makes IsMatch throw.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            bool isValidEmailAddress = false;

            try
            {
                isValidEmailAddress = emailValidator.IsMatch(email);
            }
            catch (Exception)
            {
            }

            return isValidEmailAddress;
        }
    }
}
