using System.Security;

namespace Fennodex.WPF.Login;

/// <summary>
///     The data context for the component.
/// </summary>
public class LoginContext : LoginContainerContext
{
    private SecureString? password;
    private string? code2fa;
    private bool processing;

    /// <summary>
    /// No handler can be attached yet, so the notification raised by setting Processing reaches no
    /// one.
    /// </summary>
    public LoginContext()
    {
        PasswordError = string.Empty;
        Code2faError = string.Empty;
        Processing = false;
    }

    /// <summary>
    ///     Gets or sets the email address of the user.
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    ///     Gets or sets the user's password.
    /// </summary>
    public SecureString? Password
    {
        get => password;
        set
        {
            password = value;
            OnPropertyChanged(nameof(Password));
            // Every assignment validates immediately, so clearing the field sets the
            // empty-password error straight away.
            ValidatePassword();
        }
    }

    /// <summary>
    ///     Gets or sets the error message related to the password.
    /// </summary>
    public string? PasswordError { get; set; }

    /// <summary>
    ///     Returns whether the login process has begun or not. Used for the loading indicator.
    /// </summary>
    public bool Processing
    {
        get => processing;
        set
        {
            processing = value;
            OnPropertyChanged(nameof(Processing));
        }
    }

    /// <summary>
    ///     Gets or sets the error message related to the 2fa code.
    /// </summary>
    public string? Code2faError { get; set; }

    /// <summary>
    ///     Gets or sets the 2fa code.
    /// </summary>
    public string? Code2fa
    {
        get => code2fa;
        set
        {
            code2fa = value;
            OnPropertyChanged(nameof(Code2fa));
            // Every assignment validates immediately, the same as for the password.
            ValidateCode2fa();
        }
    }

    /// <summary>
    ///     Validates the 2fa code field.
    /// </summary>
    /// <returns>Returns whether field has passed validation or not.</returns>
    public bool ValidateCode2fa()
    {
        // Any non-empty code passes, including whitespace. Format is not checked.
        if (code2fa != null && code2fa.Length > 0)
        {
            Code2faError = string.Empty;
            OnPropertyChanged(nameof(Code2faError));
            return true;
        }

        Code2faError = LoginResources.TwoFactorEmpty;
        OnPropertyChanged(nameof(Code2faError));
        return false;
    }

    /// <summary>
    ///     Validates the password field.
    /// </summary>
    /// <returns>Returns whether field has passed validation or not.</returns>
    public bool ValidatePassword()
    {
        if (password != null && password.Length > 0)
        {
            PasswordError = string.Empty;
        }
        else
        {
            PasswordError = LoginResources.PasswordEmpty;
        }

        OnPropertyChanged(nameof(PasswordError));
        // An empty PasswordError means the field passed validation.
        return PasswordError == string.Empty;
    }
}
