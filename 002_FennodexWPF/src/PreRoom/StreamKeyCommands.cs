using System.Windows.Input;

namespace Fennodex.WPF.PreRoom
{
    /// <summary>
    /// Commands of the EBS stream key popup's input buttons. The inputs execute them with their
    /// text as the parameter; EBSStreamKeyPopup binds them.
    /// </summary>
    public static class StreamKeyCommands
    {
        public static readonly RoutedUICommand CopyToClipboardCommand = new RoutedUICommand("CopyToClipboard", "CopyToClipboard", typeof(StreamKeyCommands));
        public static readonly RoutedUICommand ShowContentCommand = new RoutedUICommand("ShowContent", "ShowContent", typeof(StreamKeyCommands));
    }
}
