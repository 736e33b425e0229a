/*
 * Defines an icon button that raises mouse-up on its canvas as OnClick and can show a short
 * message popup. ShowPopup opens the popup only when it is closed and the message is non-empty. A
 * dispatcher timer then closes it after PopupDisplaySeconds.
 */
using Fennodex.WPF.Utils;
using Fennodex.WPF.Windows;
using Fennodex.UI.NativeMethods;
using System;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Fennodex.WPF.Controls
{
    public partial class IconButton : UserControl
    {
        public static readonly DependencyProperty ButtonIconSourceProperty = 
            DependencyProperty.Register("ButtonIconSource", typeof(string), typeof(IconButton));

        public static readonly DependencyProperty BackgroundEffectEnabledProperty =
    DependencyProperty.Register("BackgroundEffectEnabled", typeof(bool), typeof(IconButton), new UIPropertyMetadata(true));

        public IconButton()
        {
            InitializeComponent();
        }

        public string ButtonIconSource
        {
            get { return (string)GetValue(ButtonIconSourceProperty); }
            set { SetValue(ButtonIconSourceProperty, value); }
        }

        public bool BackgroundEffectEnabled
        {
            get { return (bool)GetValue(BackgroundEffectEnabledProperty); }
            set { SetValue(BackgroundEffectEnabledProperty, value); }
        }

        /// <summary>
        /// Shared by every instance; with 1.5, each message stays open for one and a half seconds.
        /// </summary>
        private static double PopupDisplaySeconds = 1.5;
        
        public void ShowPopup(string message)
        {
            // A call made while the popup is open is dropped; it neither replaces the text nor
            // extends the display time.
            if (!ButtonPopup.IsOpen
                && !string.IsNullOrEmpty(message))
            {
                PopupText.Text = message;
                ButtonPopup.IsOpen = true;

                // Each message gets its own timer, which stops itself on its first tick so the
                // popup is closed once.
                DispatcherTimer time = new DispatcherTimer();
                time.Interval = TimeSpan.FromSeconds(PopupDisplaySeconds);
                time.Start();

                time.Tick += (c, d) =>
                {
                    ButtonPopup.IsOpen = false;
                    time.Stop();

                };
            }
        }

        public event MouseButtonEventHandler OnClick;

        private void ButtonCanvas_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnClick?.Invoke(sender, e);
        }

    }
}
