/*
 * Hosts the tray icon tb and manages its context menu, icon images and balloon popups; App and
 * other code drive these through the public members. The constructor fills the menu from resources
 * and shows the yellow icon. ChangeMenu and MenuLogoutChange later swap items in place, so the
 * initial order is kept. Closing only hides the window, after stopping the auth HTTP listener if
 * it is listening, and minimizing removes the window from the taskbar.
 */
using H.NotifyIcon;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Navigation;
using System.Windows.Threading;
using tray.Balloons;
using tray.Commands;
using tray.Controls;

namespace tray
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These are the statuses passed to ShowPopup. WARNING, AUTH_NEEDED and LOGGED_IN have no
        /// case there, so they show nothing.
        /// </summary>
        public enum BalloonStatusEnum
        {
            ERROR,
            WARNING,
            SUCCESS,
            FAILED,
            CANCELED,
            CONNECTED,
            DISCONNECTED,
            AUTH_NEEDED,
            LOGGED_IN,
            LOGGED_OUT,
        };

        public NavigationService navigationService;
        /// <summary>
        /// Icon images are loaded by pack URI and looked up by key when the tray state changes;
        /// e.g. "yellowIcon" is used at start and on logout.
        /// </summary>
        public Dictionary<string, BitmapImage> trayIcon = new Dictionary<string, BitmapImage>{
            { "hourGlassIcon",  new BitmapImage(new Uri("pack://application:,,,/Icons/NCX_logo_hourglass.ico")) },
            { "redIcon",        new BitmapImage(new Uri("pack://application:,,,/Icons/NCX_logo_red.ico")) },
            { "yellowIcon",     new BitmapImage(new Uri("pack://application:,,,/Icons/NCX_logo_yellow.ico")) },
            { "greenIcon",      new BitmapImage(new Uri("pack://application:,,,/Icons/NCX_logo_green.ico")) },
            { "disconnected",   new BitmapImage(new Uri("pack://application:,,,/Icons/NCX_logo_disconnected.ico")) }
        };


        public MainWindow()
        {          
            InitializeComponent();
            InitializeContextMenu();
            tb.IconSource = trayIcon["yellowIcon"];
            Activate();
        }
        
        private void InitializeContextMenu()
        {

            // The initial order is login, separator, connect, diagnostics, about; logout and
            // disconnect are later swapped into the same slots.
            var LogInMenu = TryFindResource("loginMenuItem");
            var separator = TryFindResource("separator");
            tb.ContextMenu.Items.Add(LogInMenu);
            tb.ContextMenu.Items.Add(separator);

            var ConnectMenu = TryFindResource("connectMenuItem");
            tb.ContextMenu.Items.Add(ConnectMenu);

            var DiagnosticsMenu = TryFindResource("diagnosticMenuItem");
            tb.ContextMenu.Items.Add(DiagnosticsMenu);

            var aboutMenu = TryFindResource("aboutMenuItem");
            tb.ContextMenu.Items.Add(aboutMenu);
        }

        /// <summary>
        /// Replaces one resource menu item with another at the same index. addItem is inserted
        /// before removeItem, and then removeItem is removed; e.g. with login at 0,
        /// ChangeMenu("loginMenuItem", "logoutMenuItem") leaves logout at 0. Nothing changes if
        /// removeItem is absent. Matching relies on TryFindResource returning the instance already
        /// in the menu.
        /// </summary>
        public void ChangeMenu(string removeItem, string addItem)
        {
            var idx = tb.ContextMenu.Items.IndexOf(TryFindResource(removeItem));
            if (idx != -1)
            {
                tb.ContextMenu.Items.Insert(idx, TryFindResource(addItem));
                tb.ContextMenu.Items.Remove(TryFindResource(removeItem));
            }
        }

        /// <summary>
        /// Leaves a disabled connect entry after logout. If connect is present, it is just
        /// disabled. If disconnect is shown instead, a disabled connect replaces it in its slot. If
        /// neither is present, nothing changes.
        /// </summary>
        public void MenuLogoutChange()
        {
            var connectMenuItem = TryFindResource("connectMenuItem") as MenuItem;
            var disconnectMenuItem = TryFindResource("disconnectMenuItem") as MenuItem;
            var idx = tb.ContextMenu.Items.IndexOf(connectMenuItem);
            if (idx != -1)
            {
                connectMenuItem.IsEnabled = false;
            }
            else
            {
                idx = tb.ContextMenu.Items.IndexOf(disconnectMenuItem);
                if (idx != -1)
                {
                    connectMenuItem.IsEnabled = false;
                    tb.ContextMenu.Items.Insert(idx, connectMenuItem);
                    tb.ContextMenu.Items.Remove(disconnectMenuItem);
                }
            }
        }

        public void EnableDisableMenuItem(string menuItem, bool enabled)
        {
            // A key that is missing or not a MenuItem leaves item null, so the next line throws.
            var item = TryFindResource(menuItem) as MenuItem;
            item.IsEnabled = enabled;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The listener is stopped and closed only while it is listening. The close is then
            // cancelled and the window hidden, so the application keeps running in the tray.
            if (NCXAuth.ncxAuth != null)
            {
                if (NCXAuth.ncxAuth.http.IsListening)
                {
                    NCXAuth.ncxAuth.http.Stop();
                    NCXAuth.ncxAuth.http.Close();
                    GC.Collect();
                }
            }
            e.Cancel = true;
            Hide();
        }
        #region MainWindow Events
        private void mainWindow_StateChanged(object sender, EventArgs e)
        {
            // Minimizing hides the window and its taskbar button, and restoring to Normal shows
            // both again; Maximized changes neither.
            if (WindowState == WindowState.Minimized)
            {
                this.Visibility = Visibility.Hidden;
                this.ShowInTaskbar = false;
            }
            else if (WindowState == WindowState.Normal)
            {
                this.Visibility = Visibility.Visible;
                this.ShowInTaskbar = true;
            }
        }
        #endregion
        #region MainWindow Balloons
        public void ShowPopup(BalloonStatusEnum status, String message = "")
        {

            // Error-type statuses show an ErrorBalloon with the message for 10000 ms. Success,
            // connect, disconnect and logout show their own balloon for 5000 ms, without the
            // message.
            switch (status)
            {
                case BalloonStatusEnum.ERROR:
                {
                    ErrorBalloon balloon = new ErrorBalloon();
                    balloon.MessageBox.Text = message;
                    tb.ShowCustomBalloon(balloon, PopupAnimation.Scroll, 10000);
                    break;
                }
                case BalloonStatusEnum.SUCCESS:
                {
                    SuccessBalloon balloon = new SuccessBalloon();
                    tb.ShowCustomBalloon(balloon, PopupAnimation.Scroll, 5000);
                    break;
                }
                case BalloonStatusEnum.FAILED:
                case BalloonStatusEnum.CANCELED:
                {
                    ErrorBalloon balloon = new ErrorBalloon();
                    balloon.MessageBox.Text = message;
                    tb.ShowCustomBalloon(balloon, PopupAnimation.Scroll, 10000);
                    break;
                }
                case BalloonStatusEnum.CONNECTED:
                {
                    ConnectBalloon balloon = new ConnectBalloon();
                    tb.ShowCustomBalloon(balloon, PopupAnimation.Scroll, 5000);
                    break;
                }
                case BalloonStatusEnum.DISCONNECTED:
                {
                    DisconnectBalloon balloon = new DisconnectBalloon();
                    tb.ShowCustomBalloon(balloon, PopupAnimation.Scroll, 5000);
                    break;
                }
                case BalloonStatusEnum.LOGGED_OUT:
                {
                    LoggedOutBalloon balloon = new LoggedOutBalloon();
                    tb.ShowCustomBalloon(balloon, PopupAnimation.Scroll, 5000);
                    break;
                }
            }
            // This runs after every status, including those that show no balloon.
            tb.ClearNotifications();

        }
        #endregion
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            //https://stackoverflow.com/questions/72686/how-to-get-a-net-wpf-application-to-name-and-save-the-size-and-position-of-the
            base.OnRenderSizeChanged(sizeInfo);

            // Moves by half the size change so the centre stays fixed; e.g. width 400 to 300 moves
            // Left right by 50.
            if (sizeInfo.HeightChanged) Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            if (sizeInfo.WidthChanged) Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }
    }
}
