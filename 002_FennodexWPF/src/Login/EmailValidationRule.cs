/*
 * Validates email text for WPF bindings: empty or non-string input gets the empty-email error, and
 * other text must pass IsValidEmail, which the login contexts also call.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Fennodex.WPF.Login;

public class EmailValidationRule : ValidationRule
{
    private static readonly Regex emailValidator =
        new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var email = value as string;

        if (string.IsNullOrWhiteSpace(email))
        {
            return new ValidationResult(false, LoginResources.EmailEmpty);
        }

        return IsValidEmail(email) ? ValidationResult.ValidResult : new ValidationResult(false, LoginResources.InvalidEmail);
    }

    public static bool IsValidEmail(string email)
    {
        var result = false;
        // Any exception during matching, such as a null argument, counts as invalid.
        try
        {
            result = emailValidator.IsMatch(email);
        }
        catch (Exception)
        {
            // ignored
        }

        return result;
    }
}
