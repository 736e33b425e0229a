/*
 * Hosts the login flow's current section. The GoToLoginSection command swaps any UserControl
 * passed as its parameter into the first slot of the Content grid. Resizing switches the
 * ContentContainer panel between a centred layout and a top-offset layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fennodex.UI.NativeMethods;
using Fennodex.WPF.Controls;

namespace Fennodex.WPF.Login
{
    /// <summary>
    /// Interaction logic for LoginContainer.xaml
    /// </summary>
    public partial class LoginContainer : UserControl
    {
        private UserControl _view;

        public LoginContainer()
        {
            InitializeComponent();
            this.SizeChanged += this.LoginContainer_SizeChanged;
        }

        private void GoToLoginSection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any other parameter type, including null, disables the command.
            e.CanExecute = e.Parameter is UserControl;
        }

        /// <summary>
        /// Execution handler when the command is executed, goes to the appropriate view
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="e">The details of the event.</param>
        private void GoToLoginSection_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.View = e.Parameter as UserControl;
        }

        public UserControl View
        {
            get
            {
                return _view;
            }

            set
            {
                Grid contentArea = this.FindName("Content") as Grid;
                UIElement firtChild = contentArea.Children[0];
                // The grid must already hold a child at index 0. That child is replaced in place,
                // so the new section keeps its position ahead of any other children.
                contentArea.Children.RemoveAt(0);
                contentArea.Children.Insert(0, value);
                _view = value;
            }
        }

        private void LoginContainer_SizeChanged(Object sender, EventArgs e)
        {
            StackPanel panel = this.FindName("ContentContainer") as StackPanel;

            // At a height of 720 units or less the panel is centred with no top margin. Above
            // that, for example at 900, it stretches with a 100-unit top margin.
            panel.VerticalAlignment = this.ActualHeight <= 720 ? VerticalAlignment.Center : VerticalAlignment.Stretch;
            panel.Margin = new Thickness(0, this.ActualHeight <= 720 ? 0 : 100, 0, 0);
        }
    }
}
