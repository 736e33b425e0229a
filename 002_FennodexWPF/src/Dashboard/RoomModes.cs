namespace Fennodex.WPF.Dashboard
{
    /// <summary>
    /// How a room is used: a conference, a stream only, or both feeds together.
    /// </summary>
    public enum RoomModes
    {
        Conference = 0,
        StreamOnly,
        RoomWithBothFeeds
    }
}
