using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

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

        /// <summary>
        /// How long a hint from ShowPopup stays up, as for IconButton.
        /// </summary>
        private static double PopupDisplaySeconds = 1.5;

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
        /// Shows a short hint under the icon. Ignored while one is showing or when the message
        /// is empty.
        /// </summary>
        public void ShowPopup(string message)
        {
            if (!ButtonPopup.IsOpen && !string.IsNullOrEmpty(message))
            {
                PopupText.Text = message;
                ButtonPopup.IsOpen = true;
                var time = new DispatcherTimer();
                time.Interval = TimeSpan.FromSeconds(PopupDisplaySeconds);
                time.Tick += (a, b) =>
                {
                    ButtonPopup.IsOpen = false;
                    time.Stop();
                };
                time.Start();
            }
        }
    }
}
