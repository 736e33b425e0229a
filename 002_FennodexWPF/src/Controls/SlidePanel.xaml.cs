/*
 * Shows or hides its content by animating the panel's Width between zero and the content's
 * measured width. Changing IsOpen makes the content visible if needed, rebuilds the storyboards
 * from a fresh measurement, then starts the open or close storyboard. Closing collapses the panel
 * only after the close animation finishes. Loading and size changes also rebuild the storyboards,
 * and the panel's Width follows the content's width whenever the content resizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Fennodex.WPF.Controls
{
    public partial class SlidePanel : UserControl
    {
        public SlidePanel()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen),
            typeof(bool),
            typeof(SlidePanel),
            new UIPropertyMetadata(false, IsOpenedChanged));

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Registered only on SlidePanel, so the cast always succeeds here.
        /// </summary>
        private static void IsOpenedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SlidePanel panel = d as SlidePanel;
            bool isOpen = (bool)e.NewValue;
            panel.IsOpenedChaged(isOpen);
        }

        /// <summary>
        /// The one duration shared by all four width animations.
        /// </summary>
        public static readonly TimeSpan AnimationSpanMilis = TimeSpan.FromMilliseconds(250);

        public void IsOpenedChaged(bool newValue)
        {
            // Content must be visible before RefreshStoryboards measures it. A collapsed element
            // measures to zero width, which would make RefreshAnimations fail and leave the old
            // storyboards in place.
            if (newValue)
            {
                Visibility = Visibility.Visible;
                FrameworkElement content = this.Content as FrameworkElement;
                content.Visibility = Visibility.Visible;
                this.UpdateLayout();
            }
            RefreshStoryboards();
            if (newValue)
            {
                FrameworkElement content = this.Content as FrameworkElement;
                content.Visibility = Visibility.Visible;
                // The null check covers the case where no measurement has yet produced a positive
                // width, so no open storyboard exists.
                openAnimation?.Begin();
            }
            else
            {
                closeAnimation.Begin();
                // The panel collapses only when the shrink has played out; the handler is attached
                // to the storyboard that was just started.
                closeAnimation.Completed += (a, b) =>
                {
                    Visibility = Visibility.Collapsed;
                    FrameworkElement content = this.Content as FrameworkElement;
                    content.Visibility = Visibility.Collapsed;
                };
            }
        }

        public enum Direction
        {
            LeftToRight,
            RightToLeft
        }

        public static readonly DependencyProperty SlideDirectionProperty = DependencyProperty.Register(
            nameof(SlideDirection),
            typeof(Direction),
            typeof(SlidePanel),
            new UIPropertyMetadata(Direction.LeftToRight));

        public Direction SlideDirection
        {
            get => (Direction)GetValue(SlideDirectionProperty);
            // Only assignments through this property rebuild the storyboards. A value set through
            // SetValue or a binding takes effect at the next refresh, which happens on open,
            // close, size change or load.
            set
            {
                SetValue(SlideDirectionProperty, value);
                RefreshStoryboards();
            }
        }

        private DoubleAnimation openLeftToRightAnimation = null;
        private DoubleAnimation openRightToLeftAnimation = null;
        private DoubleAnimation closeLeftToRightAnimation = null;
        private DoubleAnimation closeRightToLeftAnimation = null;

        private Storyboard openAnimation = null;
        private Storyboard closeAnimation = null;

        /// <summary>
        /// Returns false and leaves all animations untouched when the content has no positive
        /// width. On success, each animation gets from and to values based on the current content
        /// width.
        /// </summary>
        private bool RefreshAnimations()
        {
            FrameworkElement child = Content as FrameworkElement;

            // A near-unbounded size lets the content report its full natural width instead of the
            // panel's current, possibly animated, width.
            child.Measure(new Size(99999, 99999));
            double contentWidth = child.DesiredSize.Width;

            if (contentWidth <= 0)
                return false;

            // zero and closedWidth are both 0, so both directions currently animate the same values.
            // With content 300 wide: open 0→300, close 300→0, over 250 ms.
            double zero = 0;
            double closedWidth = zero;
            double openWidth = contentWidth;

            PropertyPath animationProperty = new PropertyPath("Width");

            openLeftToRightAnimation = new DoubleAnimation(zero, openWidth, AnimationSpanMilis);
            Storyboard.SetTarget(openLeftToRightAnimation, this);
            Storyboard.SetTargetProperty(openLeftToRightAnimation, animationProperty);

            closeLeftToRightAnimation = new DoubleAnimation(openWidth, zero, AnimationSpanMilis);
            Storyboard.SetTarget(closeLeftToRightAnimation, this);
            Storyboard.SetTargetProperty(closeLeftToRightAnimation, animationProperty);

            openRightToLeftAnimation = new DoubleAnimation(closedWidth, openWidth, AnimationSpanMilis);
            Storyboard.SetTarget(openRightToLeftAnimation, this);
            Storyboard.SetTargetProperty(openRightToLeftAnimation, animationProperty);

            closeRightToLeftAnimation = new DoubleAnimation(openWidth, closedWidth, AnimationSpanMilis);
            Storyboard.SetTarget(closeRightToLeftAnimation, this);
            Storyboard.SetTargetProperty(closeRightToLeftAnimation, animationProperty);
            return true;
        }

        /// <summary>
        /// When measurement fails, the previous storyboards stay in use, or stay null if none were
        /// ever built.
        /// </summary>
        private void RefreshStoryboards()
        {
            bool didRefreshAnimations = RefreshAnimations();

            if (didRefreshAnimations)
            {
                openAnimation = new Storyboard();
                // With Stop, Width returns to its local value once the open animation ends;
                // OpenAnimation_Completed then sets that local value to the content width so the
                // panel stays open.
                openAnimation.FillBehavior = FillBehavior.Stop;
                openAnimation.Completed += OpenAnimation_Completed;
                openAnimation.Children.Add(SlideDirection == Direction.LeftToRight ? openLeftToRightAnimation : openRightToLeftAnimation);

                // The close storyboard keeps the default HoldEnd, so Width stays held at 0 after
                // closing until the next open storyboard takes over.
                closeAnimation = new Storyboard();
                closeAnimation.Children.Add(SlideDirection == Direction.LeftToRight ? closeLeftToRightAnimation : closeRightToLeftAnimation);
            }
        }

        private void OpenAnimation_Completed(object sender, EventArgs e)
        {
            FrameworkElement child = Content as FrameworkElement;
            child.Measure(new Size(99999, 99999));
            this.Width = child.DesiredSize.Width;
        }

        /// <summary>
        /// Rebuilding here keeps the animation end points in step with the content's current width.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshStoryboards();
            FrameworkElement content = Content as FrameworkElement;
            if (this.IsOpen)
                content.Visibility = Visibility.Visible;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshStoryboards();
            // Sets the initial state directly without animating, so an initially closed panel
            // starts collapsed.
            this.Visibility = this.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            FrameworkElement child = Content as FrameworkElement;
            child.SizeChanged += Child_SizeChanged;
        }

        private void Child_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the panel exactly as wide as its content. While a storyboard animates Width,
            // the animation value takes precedence over this local value.
            this.Width = e.NewSize.Width;
        }
    }
}
