/*
 * Code-behind for a user control whose only handler returns the user to the dashboard through a
 * shared command.
 */
using System.Windows.Controls;
using System.Windows;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for PrivateView.xaml
    /// </summary>
    public partial class PrivateView : UserControl
    {
        public PrivateView()
        {
            InitializeComponent();
        }

        private void BackToHome_Click(object sender, RoutedEventArgs e)
        {
            // Runs the shared dashboard command with both arguments null, so no parameter is
            // passed.
            CustomCommands.GoToDashboard.Execute(null, null);
        }
    }
}
