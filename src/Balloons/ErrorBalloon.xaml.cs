/*
 * Error balloon shown by the parent tray icon inside a popup. Hovering restarts the icon's close
 * timer, and the close image asks the icon to close the balloon. Once the closing event arrives,
 * hovering no longer resets the timer, and the popup is shut when a fade-out completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using H.NotifyIcon;

namespace tray.Balloons
{
    /// <summary>
    /// Interaction logic for ErrorBalloon.xaml
    /// </summary>
    public partial class ErrorBalloon : UserControl
    {
        /// <summary>
        /// Set when closing starts and never cleared, so every later hover is ignored.
        /// </summary>
        private bool isClosing;

        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        /// <summary>
        /// Registered with an empty-string default, so unset text reads as empty rather than null.
        /// </summary>
        public static readonly DependencyProperty BalloonTextProperty =
            DependencyProperty.Register("BalloonText", typeof(string), typeof(ErrorBalloon), new FrameworkPropertyMetadata(string.Empty));
        
        public ErrorBalloon()
        {
            this.InitializeComponent();

            TaskbarIcon.AddBalloonClosingHandler(this, this.OnBalloonClosing);
        }

        private void OnBalloonClosing(object sender, RoutedEventArgs e)
        {
            // Marks the routed closing event handled and flags isClosing, which grid_MouseEnter
            // checks before resetting the timer.
            e.Handled = true;
            isClosing = true;
        }

        #region Mouse Events
        private void imgClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tray icon sets this attached value when it shows the balloon, so it is available
            // from here.
            TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbarIcon.CloseBalloon();
        }

        private void grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // if we're already running the fade-out animation, do not interrupt anymore
            if (isClosing) return;

            // the tray icon assigned this attached property to simplify access
            TaskbarIcon taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            //Reset popup on hover
            taskbarIcon.ResetBalloonCloseTimer();
        }
        #endregion
        private void OnFadeOutCompleted(object sender, EventArgs e)
        {
            // The cast assumes the parent is a Popup; any other parent makes it throw.
            Popup popup = (Popup)Parent;
            popup.IsOpen = false;
        }
    }
}
