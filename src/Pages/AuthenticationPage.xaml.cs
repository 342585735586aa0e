/*
 * Runs the sign-in step after the login page: on initialization it shows an hourglass tray icon,
 * awaits NCXAuth.StartAuthentication, then updates the tray menu, icon, balloon popup, log and
 * window visibility according to the returned status. The constructor casts
 * Application.Current.MainWindow to MainWindow, so that window must be a MainWindow before this
 * page is built. On unload it aborts ncxAuth.http if that still reports listening, and disposes
 * the WebView2 control.
 */
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using tray.Commands;
using tray.Controls;
using static tray.Commands.TrayCommands;

namespace tray.Pages
{
    /// <summary>
    /// Interaction logic for AuthenticationPage.xaml
    /// </summary>
    public partial class AuthenticationPage : Page
    {
        MainWindow wnd;
        NCXAuth ncxAuth;

        public bool authCompleted { get; set; }

        public AuthenticationPage()
        {
            this.authCompleted = false;

            // MainWindow wnd associated with AuthenticationPage
            this.wnd = (MainWindow)Application.Current.MainWindow;
            // Page_Initialized dereferences ncxAuth, so creating it before InitializeComponent
            // keeps it non-null when that handler runs.
            this.ncxAuth = new NCXAuth(this);

            InitializeComponent();
        }

        private void browserView_Initialized(object sender, EventArgs e)
        {
            // Exposes the XAML-named webViewControl through the public field below once the
            // control has initialized.
            webViewControlLocal = webViewControl;
        }

        public WebView2 webViewControlLocal;

        /// <summary>
        /// Shows a warning box whose title is the given code and whose message is fixed.
        /// </summary>
        public void DisplayError(string errorCode)
        {
            string messageBoxText = "There was an Error!";
            string caption = errorCode;
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Warning;

            MessageBox.Show(messageBoxText, caption, button, icon, MessageBoxResult.Yes);
        }

        /// <summary>
        /// As an async void handler, any exception thrown by StartAuthentication is not caught
        /// here; only the returned ERROR status takes the handled failure path.
        /// </summary>
        private async void Page_Initialized(object sender, EventArgs e)
        {

            wnd.tb.IconSource = wnd.trayIcon["hourGlassIcon"];

            AuthenticationStatus status = await this.ncxAuth.StartAuthentication();

            // Only these four statuses are handled; any other value leaves the hourglass icon and
            // the window as they are.
            switch (status)
            {
                case AuthenticationStatus.SUCCESS:

                    // change the tray app menu items to 'reflect' successful login state.
                    wnd.ChangeMenu("loginMenuItem", "logoutMenuItem");
                    wnd.tb.IconSource = wnd.trayIcon["hourGlassIcon"]; 
                    // The connect item is enabled and swapped for disconnect only when the
                    // resource lookup finds a MenuItem; otherwise the menu keeps its connect
                    // entry.
                    if (this.TryFindResource("connectMenuItem") is MenuItem connectItem)
                    {
                        connectItem.IsEnabled = true;
                        wnd.ChangeMenu("connectMenuItem", "disconnectMenuItem");
                    }

                    wnd.ShowPopup(MainWindow.BalloonStatusEnum.SUCCESS,"Authentication Success!\n" +
                        "Connecting to Service Gateway...");
                    TrayCommands.trayLogger(LOGLEVEL.NOTICE, "Authentication was a success!");
                    // Hidden rather than closed, so the main window and its tray icon stay alive.
                    wnd.Visibility = Visibility.Hidden; //hide the login window
                    break;

                case AuthenticationStatus.FAILED:

                    wnd.tb.IconSource = wnd.trayIcon["redIcon"]; //switch icon to 'none'
                   
                    wnd.Visibility = Visibility.Hidden; //hide the login window
                    wnd.ShowPopup(MainWindow.BalloonStatusEnum.FAILED,"Authentication failed!");
                    TrayCommands.trayLogger(LOGLEVEL.ERROR, "Authentication failed!");

                    break;

                case AuthenticationStatus.CANCELLED:

                    wnd.tb.IconSource = wnd.trayIcon["redIcon"]; //switch icon to 'none'
                    
                    wnd.Visibility = Visibility.Hidden; //hide the login window
                    wnd.ShowPopup(MainWindow.BalloonStatusEnum.CANCELED,"Authentication Cancelled.");
                    trayLogger(LOGLEVEL.ERROR, "Authentication cancelled!");
                    break;


                case AuthenticationStatus.ERROR:

                    wnd.tb.IconSource = wnd.trayIcon["redIcon"]; //switch icon to 'none'
                    // Unlike the other failures, ERROR shows no balloon; it sends the window back
                    // to the login page and shows it, so another identifier can be entered.
                    wnd.frame.Navigate(new Uri("pack://application:,,,/Pages/LoginPage.xaml", UriKind.Absolute));
                    wnd.Visibility = Visibility.Visible; //show the login window

                    trayLogger(LOGLEVEL.ERROR, "StartAuthentication() threw error, see above for reason.");
                    break;

            }

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only while ncxAuth.http still reports listening is it aborted, the WebView2 control
            // disposed and a collection forced; otherwise nothing is released here.
            if (this.ncxAuth.http.IsListening)
            {
                this.ncxAuth.http.Abort();
                this.webViewControl.Dispose();
                GC.Collect();
            }
        }

    }
}
