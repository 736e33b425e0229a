/*
 * Shows an overlay that fades in when a transition starts and fades out and collapses when it
 * stops. The fade-in's completion runs a one-shot caller callback, which StopTransition also
 * triggers so the caller is told even if it stops early.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System;
using System.Windows;

namespace Fennodex.WPF.Transitions {

    public partial class FadeTransition : UserControl {
        #region Events
        private event EventHandler fadeInCompleted;
        #endregion

        #region Fields
        /// <summary>
        /// Starts true, so IsActive reports active on a new control before any StartTransition
        /// call.
        /// </summary>
        private bool transitioning = true;
        private Storyboard fadeInAnimation;
        private Storyboard fadeOutAnimation;
        /// <summary>
        /// Keeps the callback and its arguments paired while they are set or taken.
        /// </summary>
        private Mutex fadeInCompletedMutex = new Mutex();
        private EventArgs fadeInCompletedArgs;
        #endregion

        public FadeTransition() {
            InitializeComponent();

            // FindResource throws if either key is missing from the XAML resources.
            fadeInAnimation = FindResource("FadeInAnimation") as Storyboard;
            fadeOutAnimation = FindResource("FadeOutAnimation") as Storyboard;
 
            fadeInAnimation.Completed += FadeInAnimation_Completed;
            fadeOutAnimation.Completed += FadeOutAnimation_Completed;
        }

        #region Animation Hooks
        /// <summary>
        /// Clears and then calls the callback, so each StartTransition notifies its caller at most
        /// once.
        /// </summary>
        private void FadeInAnimation_Completed(object sender, EventArgs e) {
            fadeInCompletedMutex.WaitOne();
            EventHandler handler = this.fadeInCompleted;
            EventArgs handlerArgs = this.fadeInCompletedArgs;
            this.fadeInCompleted = null;
            this.fadeInCompletedArgs = null;
            fadeInCompletedMutex.ReleaseMutex();
            // Invoked after the fields are cleared, so a callback that calls StartTransition keeps
            // its new callback.
            handler?.Invoke(this, handlerArgs);
        }

        private void SetFadeInAnimationCompletedEvent(EventHandler onFadeInCompleted, EventArgs args) {
            fadeInCompletedMutex.WaitOne();

            this.fadeInCompletedArgs = args;
            this.fadeInCompleted = onFadeInCompleted;

            fadeInCompletedMutex.ReleaseMutex();
        }

        private void FadeOutAnimation_Completed(object sender, EventArgs e) {
            this.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Public Methods
        public void StartTransition(EventHandler onFadeInCompleted, EventArgs args) {
            // Stopping the fade-out keeps its Completed handler from collapsing the control once
            // it is shown again.
            fadeOutAnimation.Stop();
            fadeInAnimation.Stop();

            // Stored before Begin so the completion handler finds it; a previous callback that
            // never ran is dropped.
            this.SetFadeInAnimationCompletedEvent(onFadeInCompleted, args);
            this.Visibility = System.Windows.Visibility.Visible;

            fadeInAnimation.Begin();
            transitioning = true;
        }

        public void StopTransition() {
            transitioning = false;
            // Runs the pending callback at once if fade-in has not finished; if it already ran,
            // the handler is null and nothing is called.
            FadeInAnimation_Completed(this, null);
            fadeOutAnimation.Begin();
        }

        public bool IsActive() {
            return this.transitioning;
        }
        #endregion
    }

}
