using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Fennodex.WPF.Transitions
{
    /// <summary>
    /// Shown once after a login, over the dashboard, until the dashboard has loaded. Collapsed
    /// while idle.
    /// </summary>
    public partial class PostLoginAnimation : UserControl
    {
        /// <summary>
        /// Raised once the animation has ended after StopAnimating.
        /// </summary>
        public event EventHandler Completed;

        private Storyboard loopAnimation;
        private Storyboard endAnimation;

        public PostLoginAnimation()
        {
            InitializeComponent();
            loopAnimation = FindResource("LoopAnimation") as Storyboard;
            endAnimation = FindResource("EndAnimation") as Storyboard;
            endAnimation.Completed += EndAnimation_Completed;
        }

        public void StartAnimating()
        {
            Visibility = Visibility.Visible;
            loopAnimation.Begin(this, true);
        }

        /// <summary>
        /// Fades the animation out; Completed follows when the fade ends.
        /// </summary>
        public void StopAnimating()
        {
            loopAnimation.Stop(this);
            endAnimation.Begin(this, true);
        }

        private void EndAnimation_Completed(object sender, EventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // Releases the faded opacity so a later StartAnimating shows the control again.
            endAnimation.Remove(this);
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
