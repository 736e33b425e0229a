namespace Fennodex.WPF.PreRoom
{
    /// <summary>
    /// What the EBS stream key popup shows: Loading while a request runs, Hidden for a masked
    /// key, NotYetCreated when the room has no key, Shown for the key itself.
    /// </summary>
    public enum StreamKeyState
    {
        Loading,
        Hidden,
        NotYetCreated,
        Shown
    }
}
