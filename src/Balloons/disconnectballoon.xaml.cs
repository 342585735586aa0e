using H.NotifyIcon;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace tray.Balloons
{

    /// <summary>
    /// Interaction logic for disconnectballoon.xaml
    /// </summary>
    public partial class DisconnectBalloon : UserControl
    {
        /// <summary>
        /// Set once BalloonClosing fires and never cleared, so hovering during the fade-out cannot
        /// restart the close timer.
        /// </summary>
        private bool isClosing;


        /// <summary>
        /// Initializes the balloon.
        /// </summary>
        public DisconnectBalloon()
        {
            this.InitializeComponent();

            //register as BalloonClosing event handler. The BalloonClosing is a routed event
            //that is triggered by the TaskbarIcon.
            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
        }

        /// <summary>
        /// Code behind DP for BalloonText, since UserControl.ContextProperty can't be overriden, nor can it
        /// be used from XAML.
        /// </summary>
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member 'DisconnectBalloon.BalloonText'
        public static readonly DependencyProperty BalloonTextProperty =
                DependencyProperty.Register("BalloonText", typeof(string), typeof(DisconnectBalloon),
                new FrameworkPropertyMetadata(string.Empty));
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member 'DisconnectBalloon.BalloonText'

        /// <summary>
        /// Sets or gets the text displayed in the BalloonText DP.
        /// </summary>
        public string BalloonText
        {
            set => SetValue(BalloonTextProperty, value);
            get => (string)GetValue(BalloonTextProperty);
        }

        /// <summary>
        /// To handle the event when the balloon gets closed (either programmatically or when the
        /// close button was clicked), implement an attached event handler for the RoutedEvent
        /// "BalloonClosingEvent".
        /// </summary>
        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            e.Handled = true; //suppresses the popup from being closed immediately
            this.isClosing = true;
        }

        private void imgClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closing goes through the TaskbarIcon so that BalloonClosing is raised and the
            // FadeOut storyboard runs, instead of the popup vanishing at once.
            TaskbarIcon.GetParentTaskbarIcon(this).CloseBalloon();
        }

        private void grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hovering during the fade-out would otherwise reset the timer on a balloon that is
            // already closing.
            if (this.isClosing)
                return;

            //the tray icon assigned this attached property to simplify access
            TaskbarIcon.GetParentTaskbarIcon(this).ResetBalloonCloseTimer();
        }

        /// <summary>
        /// Runs when FadeOut ends. OnBalloonClosing marks the close as handled, so the popup stays
        /// open and must be closed here. The parent must be a Popup, or the cast throws.
        /// </summary>
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            Popup pp = (Popup)this.Parent;
            pp.IsOpen = false;
        }
    }
}
