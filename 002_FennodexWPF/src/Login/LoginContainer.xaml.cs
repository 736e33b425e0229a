/*
 * Hosts the login screens one at a time, swapping in the UserControl carried by a GoToLoginSection
 * command. It also re-centres the content whenever the control is resized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Automation;
using System.Windows.Interop;

namespace Fennodex.WPF.Login
{
    public partial class LoginContainer : UserControl
    {
        private UserControl _view;
        public UserControl View
        {
            set
            {
                // Replaces the first child of the Content grid, so that grid must already hold a
                // child at index 0; otherwise RemoveAt throws.
                Grid content = FindName("Content") as Grid;

                content.Children.RemoveAt(0);

                content.Children.Insert(0, value);

                _view = value;
            }
            get { return _view; }
        }

        public LoginContainer()
        {
            InitializeComponent();

            this.SizeChanged += LoginContainer_SizeChanged;
        }

        private void GoToLoginSection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = e.Parameter is UserControl;
        }
        private void GoToLoginSection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.View = e.Parameter as UserControl;
        }

        private void LoginContainer_SizeChanged(object sender, EventArgs e)
        {
            StackPanel container = this.FindName("ContentContainer") as StackPanel;
            // Above 720 units of height the content stretches with a top margin of 100. For
            // example, 800 gives Stretch and 100, while 600 gives Center and 0.
            container.VerticalAlignment = this.ActualHeight > 720 ? VerticalAlignment.Stretch : VerticalAlignment.Center;
            container.Margin = new Thickness(0, this.ActualHeight > 720 ? 100 : 0, 0, 0);
        }
    }
}
