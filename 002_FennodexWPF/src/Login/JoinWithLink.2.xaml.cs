/*
 * Handles the join-with-link form. Continue submits the entered link through
 * JoinRoom.JoinWithLink, and both Cancel and the sign-in link go back to a new pre-login screen.
 */
using Fennodex.UI.NativeMethods;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fennodex.WPF.Login
{
	public partial class JoinWithLink : UserControl
	{
		public JoinWithLink()
		{
			InitializeComponent();
			this.DataContext = new JoinWithLinkContext();
		}

		public JoinWithLinkContext JoinWithLinkInfo
		{
			get { return (JoinWithLinkContext)this.DataContext; }
			set { this.DataContext = value; }
		}

		private void Continue_Click(object sender, RoutedEventArgs e)
		{
            // The Processing flag blocks repeated clicks while a join is under way. It is cleared
            // only when JoinWithLink returns false, and it stays set once the join thread has
            // started.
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
