namespace Fennodex.WPF.Login;

/// <summary>
/// The base constructor sets Error and the room fields to empty.
/// </summary>
public class JoinWithLinkContext : LoginContainerContext
{
    private string? roomLink;
    private bool processing;

    /// <summary>
    /// A full Fennodex link that the user can paste into the form.
    /// We parse this link for the room hash and fetch the corresponding room details.
    /// </summary>
    public string? RoomLink
    {
        get => roomLink;
        set
        {
            roomLink = value;
            // Setting the link stores it and notifies bindings, but does not parse it.
            OnPropertyChanged(nameof(RoomLink));
        }
    }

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
