using System;

namespace Fennodex.WPF.Login;

/// <summary>
///     A data context for the company SSO login section.
/// </summary>
public class CompanySSOContext : LoginContainerContext
{
    private string? email;

    public CompanySSOContext()
    {
        Error = string.Empty;
    }

    /// <summary>
    ///     Gets or sets the user's email.
    /// </summary>
    public string? Email
    {
        get => email;
        set
        {
            email = value;
            // Live re-validation only starts once an error is showing.
            OnPropertyChanged(nameof(Email));

            // Re-validate as field changes if we're currently in an error state
            if (!Error!.Equals(string.Empty))
            {
                ValidateEmail();
            }
        }
    }

    /// <summary>
    ///     Validates the email field.
    /// </summary>
    /// <returns>Returns whether field has passed validation or not.</returns>
    public bool ValidateEmail()
    {
        // The checks are the same as for pre-login: empty gives the empty message, and a pattern
        // mismatch gives the invalid message.
        Error = string.Empty;
        if (Email == null || Email.Equals(string.Empty))
        {
            Error = LoginResources.EmailEmpty;
        }

        if (Email != null && !Email.Equals(string.Empty) && !EmailValidationRule.IsValidEmail(Email))
        {
            // check email validation
            Error = LoginResources.InvalidEmail;
        }

        OnPropertyChanged(nameof(Error));
        return Error == string.Empty;
    }
}
