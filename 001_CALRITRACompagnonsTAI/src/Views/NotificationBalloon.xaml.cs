namespace CALRITRA.Compagnons.TAI.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    using H.NotifyIcon;

    /// <summary>
    /// Represents a notification balloon.
    /// </summary>
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    public class NotificationBalloon : UserControl
    {
        /// <summary>
        /// The closing flag.
        /// </summary>
        private bool isClosing;

        /// <summary>
        /// The close button.
        /// </summary>
        private Button closeButton;

        /// <summary>
        /// The fade-out storyboard.
        /// </summary>
        private Storyboard fadeOutStoryboard;

        /// <summary>
        /// Initializes the <see cref="NotificationBalloon"/> class.
        /// </summary>
        static NotificationBalloon()
        {
            // Points the default style key at this type so its template comes from the theme style
            // defined for NotificationBalloon.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationBalloon), new FrameworkPropertyMetadata(typeof(NotificationBalloon)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationBalloon"/> class.
        /// </summary>
        public NotificationBalloon()
        {
            TaskbarIcon.AddBalloonClosingHandler(this, this.OnBalloonClosing);
            this.MouseEnter += this.NotificationBalloon_MouseEnter;
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var border = this.GetTemplateChild("PART_Border") as Border;
            if (border != null)
            {
                // The close button and storyboard are only wired when the template provides
                // PART_Border.
                this.closeButton = this.GetTemplateChild("PART_CloseButton") as Button;
                if (this.closeButton != null)
                {
                    this.closeButton.Click += this.CloseButton_Click;
                }

                // The storyboard is looked up from the border's resources; without a "FadeOut"
                // resource the balloon closes at once with no animation.
                this.fadeOutStoryboard = border.TryFindResource("FadeOut") as Storyboard;
                if (this.fadeOutStoryboard != null)
                {
                    this.fadeOutStoryboard.Completed += this.OnFadeOutCompleted;
                }
            }
        }

        /// <summary>
        /// Handles the BalloonClosing event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // Set before anything else so a mouse entering during the fade-out no longer resets
            // the close timer.
            this.isClosing = true;

            // Handlers are detached here so a balloon that is already closing does not react to a
            // second close request, a hover or a click.
            TaskbarIcon.RemoveBalloonClosingHandler(this, this.OnBalloonClosing);
            this.MouseEnter -= this.NotificationBalloon_MouseEnter;

            if (this.closeButton != null)
            {
                this.closeButton.Click -= this.CloseButton_Click;
            }

            if (this.fadeOutStoryboard != null)
            {
                // Marking the closing event handled keeps the balloon open so the fade-out can
                // run; the popup is closed once the storyboard completes.
                e.Handled = true;
                this.fadeOutStoryboard.Begin();
            }
        }

        /// <summary>
        /// Handles the MouseEnter event of the NotificationBalloon.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void NotificationBalloon_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.isClosing)
            {
                return;
            }

            // Resetting the parent icon's close timer on each hover keeps the balloon up while the
            // pointer is over it.
            var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbarIcon.ResetBalloonCloseTimer();
        }

        /// <summary>
        /// Handles the Completed event of the fade-out storyboard.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // The balloon is expected to be hosted directly in a Popup; any other parent type
            // makes this cast throw.
            var popup = (System.Windows.Controls.Primitives.Popup)this.Parent;
            if (popup != null)
            {
                popup.IsOpen = false;
            }

            if (this.fadeOutStoryboard != null)
            {
                // Completed is detached after the first run, so a balloon fades out and closes its
                // popup only once.
                this.fadeOutStoryboard.Completed -= this.OnFadeOutCompleted;
            }
        }

        /// <summary>
        /// Handles the Click event of the CloseButton.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            // Asking the icon to close raises the closing event, which starts the fade-out rather
            // than removing the popup directly.
            taskbarIcon.CloseBalloon();
        }
    }
}
