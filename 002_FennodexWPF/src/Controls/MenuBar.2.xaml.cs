/*
 * A menu bar grid whose DataContext is a MenuContext created in the constructor. ToggleMenu flips
 * MenuContext.ShowMenu. The menu button is disabled when clicked and re-enabled when the menu
 * popup closes. Refresh reloads the context and copies its user name into the account info
 * display, both on load and after login completes.
 */
using Fennodex.WPF.Utils;
using Fennodex.WPF.Windows;
using Fennodex.UI.NativeMethods;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Fennodex.WPF.Controls
{
    public partial class MenuBar : Grid
    {
        public MenuBar()
        {
            InitializeComponent();
            MenuContext = new MenuContext();
        }

        /// <summary>
        /// Stored as the DataContext, so assigning a new context rebinds the content under the
        /// grid. The getter casts and throws if DataContext holds a different non-null type.
        /// </summary>
        public MenuContext MenuContext
        {
            get => (MenuContext)DataContext;
            set { DataContext = value; }
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling first stops repeated clicks from toggling the menu again before
            // MenuPopup_Closed re-enables the button.
            MenuButton.IsEnabled = false;
            ToggleMenu();
        }

        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            BrowserLauncher.LaunchUrl("/admin/");
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            LiveRoomInterface.GUI_ShowAboutFennodexModal();
            e.Handled = true;
        }

        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.GoToAccount.Execute(null, null);
        }

        private void DashboardButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through TryExecute with the main window as the target, whereas the account
            // button executes its command directly with no target.
            CustomCommands.TryExecute(CustomCommands.GoToDashboard, null, Application.Current.MainWindow);
        }

        public void ToggleMenu()
        {
            MenuContext.ShowMenu = !MenuContext.ShowMenu;
        }

        private void LoginComplete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Always allowed, so the login-complete command can refresh the bar whenever it is
            // raised.
            e.CanExecute = true;
        }

        private void LoginComplete_Executed(object sender, ExecutedRoutedEventArgs e)
        {            
            Refresh();
        }

        private void MenuBar_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            
        }

        private void MenuPopup_Closed(object sender, EventArgs e)
        {
            MenuButton.IsEnabled = true;
        }

        public static readonly DependencyProperty ShowDashboardProperty = DependencyProperty.Register("ShowDashboard", typeof(bool), typeof(MenuBar), new UIPropertyMetadata(false, ShowDashboardChanged));

        public bool ShowDashboard
        {
            get { return (bool)GetValue(ShowDashboardProperty); }
            set { SetValue(ShowDashboardProperty, value); }
        }

        /// <summary>
        /// Shows exactly one of the account and dashboard buttons: true shows Dashboard and false
        /// shows Account. The callback runs only on a change, so until the first change the buttons
        /// keep their markup visibility.
        /// </summary>
        private static void ShowDashboardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menuBar = d as MenuBar;

            if (menuBar.ShowDashboard)
            {
                menuBar.AccountButton.Visibility = Visibility.Collapsed;
                menuBar.DashboardButton.Visibility = Visibility.Visible;
            }
            else
            {
                menuBar.AccountButton.Visibility = Visibility.Visible;
                menuBar.DashboardButton.Visibility = Visibility.Collapsed;
            }
        }

        public void Refresh()
        {
            MenuContext.Refresh();
            accountInfo.InfoContext.DisplayName = MenuContext.UserName;
        }
    }
}
