using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// A read-only text field with an icon on its right. Clicking the icon executes
    /// RightButtonCommand with Input as the parameter; the command is raised from the icon's
    /// Canvas, whose DataContext is this control.
    /// </summary>
    public partial class AdornedTextInput : UserControl
    {
        public static readonly DependencyProperty InputProperty =
            DependencyProperty.Register(nameof(Input), typeof(string), typeof(AdornedTextInput));

        public static readonly DependencyProperty RightButtonCommandProperty =
            DependencyProperty.Register(nameof(RightButtonCommand), typeof(ICommand), typeof(AdornedTextInput));

        public static readonly DependencyProperty ButtonIconSourceProperty =
            DependencyProperty.Register(nameof(ButtonIconSource), typeof(string), typeof(AdornedTextInput));

        public AdornedTextInput()
        {
            InitializeComponent();
        }

        public string Input
        {
            get { return (string)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public ICommand RightButtonCommand
        {
            get { return (ICommand)GetValue(RightButtonCommandProperty); }
            set { SetValue(RightButtonCommandProperty, value); }
        }

        public string ButtonIconSource
        {
            get { return (string)GetValue(ButtonIconSourceProperty); }
            set { SetValue(ButtonIconSourceProperty, value); }
        }

        /// <summary>
        /// Shows a short hint under the icon, as IconButton does.
        /// </summary>
        public void ShowPopup(string message)
        {
            RightIcon.ShowPopup(message);
        }
    }
}
