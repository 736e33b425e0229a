using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Fennodex.WPF.Login;

/// <summary>
///     A helper class for other login sections to extend from.
///     Enables the login container to update parts of the shared login components.
/// </summary>
public class LoginContainerContext : INotifyPropertyChanged
{
    /// <summary>
    /// Each string starts empty rather than null. The email setters in the subclasses call
    /// Error!.Equals and depend on it being non-null.
    /// </summary>
    public LoginContainerContext()
    {
        Error = string.Empty;
        RoomHash = string.Empty;
        SpecialInviteId = string.Empty;
        RoomId = string.Empty;
    }

    /// <summary>
    ///     Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    ///     Gets or sets the room hash.
    /// </summary>
    public string? RoomHash { get; set; }

    /// <summary>
    ///     Gets or sets the special invite Id, if someone joined a room with a special link.
    /// </summary>
    public string? SpecialInviteId { get; set; }

    /// <summary>
    ///     Gets or sets the meeting Id, after it has been fetched using the room hash.
    /// </summary>
    public string? RoomId { get; set; }

    /// <summary>
    ///     Gets or sets the current error message.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    ///     Signals that the property has changed and updates the bounded element in XAML with the new value.
    /// </summary>
    /// <param name="name">The name of the property that changed.</param>
    protected void OnPropertyChanged(string? name)
    {
        // The auto-properties above never raise this event themselves. Only setters that call this
        // method notify bindings.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
