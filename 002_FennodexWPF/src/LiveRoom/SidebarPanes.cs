namespace Fennodex.WPF.LiveRoom
{
    /// <summary>
    /// The pane the live room's sidebar shows.
    /// </summary>
    public enum SidebarPanes
    {
        Chat,
        Notes,
        FileStreamer
    }
}
