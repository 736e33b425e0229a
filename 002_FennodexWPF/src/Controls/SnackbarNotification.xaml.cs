/*
 * Shows a short message in a popup that grows upward from just above the parent window's bottom
 * edge, centred horizontally over the parent. A timer closes it after the given number of seconds,
 * and minimizing, moving, resizing or deactivating the parent closes it earlier. Show only
 * constructs an instance; the constructor does all placement, animation and opening.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Fennodex.WPF.Controls
{
    public partial class SnackbarNotification : Popup
    {
        private static readonly int SnackbarMaxWidth = 750;
        private const int DefaultDisplaySeconds = 7;
        private const double desiredHeight = 75;
        private double startingPoint = 0;

        public SnackbarNotification(string message, Window parent, float displaySeconds)
        {
            InitializeComponent();
            if (parent == null)
            {
                parent = Application.Current.MainWindow;
            }

            DisplayText.Text = message;

            // Falls back to 200 only when there is no parent at all; the constructor then returns
            // below, so such a snackbar is never opened.
            double parentWidth = (parent != null ? parent.ActualWidth : 200);

            // Leaves 50 pixels on each side and caps the width at 750. A 1000-wide parent gives
            // 750, a 600-wide parent gives 500, and a parent 100 or narrower gives 0.
            Width = Math.Max(0, Math.Min(SnackbarMaxWidth, parentWidth - 100));
            if (parent == null)
            {
                return;
            }

            PlacementTarget = parent;
            Placement = PlacementMode.Absolute;
            // Absolute placement uses screen coordinates, so the offset adds the parent's left
            // edge to centre the popup. For example, Left 100, width 600 and popup width 500 give
            // an offset of 150.
            HorizontalOffset = parent.Left + (parentWidth - Width) / 2;
            VerticalOffset = 0;

            // The base point sits 8 pixels above the parent's bottom edge; the slide-up animation
            // starts from here.
            startingPoint = parent.Top + parent.ActualHeight - 8;

            InitAnimations();

            DispatcherTimer time = new DispatcherTimer();
            time.Interval = TimeSpan.FromSeconds(displaySeconds);
            time.Start();
            time.Tick += (a, b) =>
            {
                IsOpen = false;
                time.Stop();
            };

            // Opens only when the parent is visible; otherwise the popup stays closed but the
            // timer still runs.
            IsOpen = parent.IsVisible;

            parent.StateChanged += (s, e) =>
            {
                if (parent.WindowState == WindowState.Minimized)
                {
                    this.IsOpen = false;
                }
            };
            parent.LocationChanged += (s, e) =>
            {
                this.IsOpen = false;
            };
            parent.SizeChanged += (s, e) =>
            {
                this.IsOpen = false;
            };
            parent.Deactivated += (s, e) =>
            {
                this.IsOpen = false;
            };
        }

        private void ClosePopup(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
        }

        /// <summary>
        /// Runs both animations together for 0.75 s. Height grows from 0 to 75 while VerticalOffset
        /// moves up by the same 75, so the bottom edge stays at startingPoint and the snackbar
        /// appears to rise from below. startingPoint must be set before this is called.
        /// </summary>
        private void InitAnimations()
        {
            Storyboard board = new Storyboard();

            Duration duration = TimeSpan.FromSeconds(0.75);

            var spawnFromBelowAnimation = new DoubleAnimation(0, desiredHeight, duration);
            board.Children.Add(spawnFromBelowAnimation);
            Storyboard.SetTarget(spawnFromBelowAnimation, this);
            Storyboard.SetTargetProperty(spawnFromBelowAnimation, new PropertyPath("Height"));

            var slideUpAnimation = new DoubleAnimation(startingPoint, startingPoint - desiredHeight, duration);
            board.Children.Add(slideUpAnimation);
            Storyboard.SetTarget(slideUpAnimation, this);
            Storyboard.SetTargetProperty(slideUpAnimation, new PropertyPath("VerticalOffset"));

            board.Begin();
        }

        public static void Show(string message, Window parent, float displaySeconds = DefaultDisplaySeconds)
        {
            var snackbar = new SnackbarNotification(message, parent, displaySeconds);
        }
    }
}
