/*
 * A text block that passes its Target string to BrowserLauncher when the left mouse button is
 * released over it. Target is a dependency property, so it can be bound or set in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Interaction logic for LinkButton.xaml
    /// </summary>
    public partial class LinkButton : TextBlock
    {      
        public static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(string), typeof(LinkButton));

        public LinkButton()
        {
            InitializeComponent();            
        }

        public string Target
        {
            get { return (string)GetValue(TargetProperty); }
            set
            {
                SetValue(TargetProperty, value);
            }
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {                                  
            // Target is passed as it is, including null when nothing was set.
            BrowserLauncher.LaunchUrl(Target);            
        }


    }
}
