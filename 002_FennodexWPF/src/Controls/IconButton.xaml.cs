/*
 * Clickable icon control that passes mouse-up on its canvas to the OnClick event and can show a
 * short-lived text bubble. ShowPopup fills PopupText, opens ButtonPopup and starts a
 * DispatcherTimer that closes it after PopupDisplaySeconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Fennodex.WPF.Controls
{
    public partial class IconButton : UserControl
    {
        #region Parameters
        public string ButtonIconSource
        {
            get => (string)GetValue(ButtonIconSourceProperty);
            set => SetValue(ButtonIconSourceProperty, value);
        }

        public bool BackgroundEffectEnabled
        {
            get => (bool)GetValue(BackgroundEffectEnabledProperty);
            set => SetValue(BackgroundEffectEnabledProperty, value);
        }

        public static readonly DependencyProperty ButtonIconSourceProperty = DependencyProperty.Register("ButtonIconSource", typeof(string), typeof(IconButton));
        /// <summary>
        /// BackgroundEffectEnabled defaults to true through its metadata, while ButtonIconSource
        /// has no default and stays null until set.
        /// </summary>
        public static readonly DependencyProperty BackgroundEffectEnabledProperty = DependencyProperty.Register("BackgroundEffectEnabled", typeof(bool), typeof(IconButton), new UIPropertyMetadata(true));
        #endregion

        public void ShowPopup(string message)
        {
            // A call while the bubble is already open, or with a null or empty message, does
            // nothing, so messages never stack and the running timer is not restarted.
            if (!ButtonPopup.IsOpen && !string.IsNullOrEmpty(message))
            {
                PopupText.Text = message;
                ButtonPopup.IsOpen = true;
                var time = new DispatcherTimer();
                time.Interval = TimeSpan.FromSeconds(PopupDisplaySeconds);
                time.Start();
                // The handler stops the timer on its first tick, so the bubble closes once, 1.5
                // seconds after opening with the default value.
                time.Tick += (a, b) =>
                {
                    ButtonPopup.IsOpen = false;
                    time.Stop();
                };
            }
        }

        #region Events
        public event System.Windows.Input.MouseButtonEventHandler OnClick;
        #endregion

        /// <summary>
        /// Static, so one value is shared by every IconButton; it is read each time ShowPopup
        /// creates a timer.
        /// </summary>
        static double PopupDisplaySeconds = 1.5;

        public IconButton()
        {
            InitializeComponent();
        }

        private void ButtonCanvas_OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The canvas is passed on as sender, not this IconButton, so handlers receive the
            // inner element.
            OnClick?.Invoke(sender, e);
        }
    }
}
