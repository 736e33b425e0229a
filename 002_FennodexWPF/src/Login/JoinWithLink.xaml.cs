/*
 * Takes a pasted room or invite link and hands it to JoinRoom.JoinWithLink, while Cancel and the
 * sign-in link both return to a fresh PreLogin.
 */
using Fennodex.UI.NativeMethods;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for JoinWithLink.xaml
    /// </summary>
    public partial class JoinWithLink : UserControl
    {
        public JoinWithLink()
        {
            InitializeComponent();
            DataContext = new JoinWithLinkContext();
        }

        public JoinWithLinkContext JoinWithLinkInfo
        {
            get { return (JoinWithLinkContext)DataContext; }
            set { DataContext = value; }
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Processing blocks repeat clicks while a join is under way; it is cleared only when
            // JoinWithLink returns false, since on true the join thread handles navigation from
            // here on.
            if (!JoinWithLinkInfo.Processing)
            {
                JoinWithLinkInfo.Processing = true;
                if (!JoinRoom.JoinWithLink(JoinWithLinkInfo.RoomLink))
                {
                    JoinWithLinkInfo.Processing = false;
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, new PreLogin(), this);
        }

        private void SignIn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.GoToLoginSection, new PreLogin(), this);
        }
    }
}
