namespace Fennodex.WPF.Login;

/// <summary>
///     A data context for the Join with Pre-login section.
/// </summary>
public class PreLoginContext : LoginContainerContext
{
    private string? email;
    private string? description;

    public PreLoginContext()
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
            // A first entry is never validated here. Checking only starts after an explicit
            // ValidateEmail has set an error.
            OnPropertyChanged(nameof(Email));

            // Re-validate as field changes if we're currently in an error state
            if (!Error!.Equals(string.Empty))
            {
                ValidateEmail();
            }
        }
    }

    /// <summary>
    ///     Gets or sets the user's description.
    /// </summary>
    public string? Description
    {
        get => description;
        set
        {
            description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    /// <summary>
    ///     Validates the email field.
    /// </summary>
    /// <returns>Returns whether field has passed validation or not.</returns>
    public bool ValidateEmail()
    {
        // Error is reset first, and the two checks below are mutually exclusive, so at most one
        // message is left.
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
        // An empty Error means the email is present and matches the pattern.
        return Error == string.Empty;
    }
}
