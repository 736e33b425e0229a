/*
 * TextBlock that works as a hyperlink: releasing the left mouse button over it hands its Target
 * string to BrowserLauncher.LaunchUrl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for LinkButton.xaml
    /// </summary>
    public partial class LinkButton : TextBlock
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.RegisterAttached("Target", typeof(string), typeof(LinkButton));

        public LinkButton()
        {
            InitializeComponent();
        }

        public string Target
        {
            get { return (string)GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Target is read at click time, so a bound value that changes after the control loads
            // is the one used.
            BrowserLauncher.LaunchUrl(Target);
        }
    }
}
