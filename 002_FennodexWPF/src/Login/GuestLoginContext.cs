namespace Fennodex.WPF.Login;

/// <summary>
///     The data context for the component.
/// </summary>
public class GuestLoginContext : LoginContainerContext
{
    private string? displayName;
    private bool processing;

    /// <summary>
    /// The base constructor already sets Error to empty as well.
    /// </summary>
    public GuestLoginContext()
    {
        Error = string.Empty;
    }

    /// <summary>
    ///     Gets the user's display name.
    /// </summary>
    public string? DisplayName
    {
        get => displayName;
        set
        {
            displayName = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    }

    /// <summary>
    ///     Checks if the display name field is valid.
    /// </summary>
    public bool ValidateDisplayName()
    {
        // IsNullOrEmpty lets a whitespace-only display name pass.
        if (!string.IsNullOrEmpty(displayName))
        {
            Error = string.Empty;
            // Error is a plain property, so the binding only updates through this explicit
            // notification.
            OnPropertyChanged(nameof(Error));
            return true;
        }

        Error = LoginResources.DisplayNameEmpty;
        OnPropertyChanged(nameof(Error));
        return false;
    }

    /// <summary>
    ///     Indicates if the login process has begun.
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
}
