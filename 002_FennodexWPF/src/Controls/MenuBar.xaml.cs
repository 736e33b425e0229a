using Fennodex.WPF.Modals;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for MenuBar.xaml
    /// </summary>
    public partial class MenuBar : Grid
    {
        #region "Dependency Properties"
        // When a new admin login is processed, this also needs to be called.
        public static readonly DependencyProperty ShowDashboardProperty = DependencyProperty.Register("ShowDashboard", typeof(bool), typeof(MenuBar), new UIPropertyMetadata(false, ShowDashboardChanged));
        #endregion

        public MenuBar()
        {
            // <b> HACK ALERT </b> This constructor is needed because the table does not bind to the MenuContext.
            // Styles.xaml sets a default ResourceDictionary entry for MenuContext, so it will show up in any XAML window,
            // including in design mode. But it won't show up in code behind.
            // To solve this, thsi constructor explicitly sets MenuContext to the new context.

            InitializeComponent();
            // MenuContext is the DataContext, so this replaces any inherited one. The popup's
            // ShowMenu binding and the Refresh calls rely on it.
            this.MenuContext = new MenuContext();
        }

        public MenuContext MenuContext
        {
            get { return (MenuContext)this.DataContext; }
            set { this.DataContext = value; }
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            //Re-enabled by MenuPopup_Closed().
            MenuButton.IsEnabled = false;
            ToggleMenu();
        }

        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            // The relative path is passed as is. Resolving it is left to BrowserLauncher.
            BrowserLauncher.LaunchUrl("/admin/");
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            About.ShowPopup();
        }

        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.GoToAccount.Execute(null, null);
        }

        private void DashboardButton_Click(object sender, RoutedEventArgs e)
        {
            CustomCommands.TryExecute(CustomCommands.GoToDashboard, null, Application.Current.MainWindow);
        }

        public void ToggleMenu()
        {
            // The popup's IsOpen is bound two-way to ShowMenu. When a click outside closes it,
            // false is written back, so the next toggle opens it again.
            this.MenuContext.ShowMenu = !this.MenuContext.ShowMenu;
        }

        /// <summary>
        /// Always executable, so every LoginComplete routed through this grid refreshes the menu.
        /// </summary>
        private void LoginComplete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void LoginComplete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Refreshes the menu after a login.
            this.MenuContext.Refresh();
        }

        private void MenuBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the menu on first load, before any login has completed.
            this.MenuContext.Refresh();
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void MenuPopup_Closed(object sender, System.EventArgs e)
        {
            // Closing is the only place the menu button is enabled again.
            MenuButton.IsEnabled = true;
        }

        public bool ShowDashboard
        {
            get { return (bool)GetValue(ShowDashboardProperty); }
            set { SetValue(ShowDashboardProperty, value); }
        }

        /// <summary>
        /// On "Dependency Properties"
        /// </summary>

        static void ShowDashboardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Exactly one of Account and Dashboard is visible. The callback runs only on a change,
            // and the default of false already matches the XAML layout, so nothing is needed at
            // startup.
            MenuBar menuBar = d as MenuBar;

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
    }
}
