using System;
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using tray.Commands;
using tray.Controls;
using System.Runtime.InteropServices;                       //For AttachConsole

namespace tray
{
    /// <summary>
    /// APP Class Methods: defines methods to be called when the application is exiting
    /// </summary>
    public partial class App : Application
    {
        // using string to initialize logLevel, not Enum
        public static string appLogLevel = "";
        public static string appMtuValue = "1500";
        
        [DllImport("Kernel32.dll")]
        public static extern bool AttachConsole(int processId);

        protected override void OnExit(ExitEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).tb.Icon.Dispose();
            base.OnExit(e);
        }

        #region Start Functions
 
        /// <summary>
        /// OnStartup: defines methods to be called when the application starts
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            // Attaches to the parent process's console so Console output shows when launched from
            // a shell; the false return on a normal launch is ignored.
            AttachConsole(-1); // enable debug output when started from a console
            Console.WriteLine("Start");
            // Caps every WPF animation, including the balloon fades, at 15 frames per second
            // unless a timeline sets its own rate.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 15 });
            // Unhandled exceptions are logged as FATAL; the process still terminates afterwards.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AppDomainUnhandledException);

            // The logger starts first so the pipe server and IPC setup below can log.
            TrayCommands.startLogger();
            TrayPipeServer pipeServer = new TrayPipeServer();
            // Registry settings are read before the server starts listening.
            pipeServer.ReadAORegistry();
            pipeServer.StartPipeServer();

            TrayCommands.startTrayIpc();

            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
        }

        /// <summary>
        /// AppDomainUnhandledException: defines unhandled app exceptions to be logged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            TrayCommands.trayLogger(TrayCommands.LOGLEVEL.FATAL, e.ExceptionObject.ToString());
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                // Locking cancels the token expiry task; unlocking restarts token refresh only if
                // the user is still logged in.
                case SessionSwitchReason.SessionLock:
                    // cancel login polling
                    TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, "User locked account. Stop config poll if running.");
                    NCXAuth.ncxAuth?.expiryTaskToken?.Cancel();
                    break;
                case SessionSwitchReason.SessionUnlock:
                    TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, "User unlocked account, check auth state.");
                    if (NCXAuth.ncxAuth != null)
                    {
                        // A logged-out user gets the main window restored, activated and pointed
                        // at the login page.
                        if (NCXAuth.ncxAuth.userStatus == UserStatus.LOGGED_OUT)
                        {
                            TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, "User logged out, show login screen");
                            ShowLoginPage();
                        } else if (NCXAuth.ncxAuth.userStatus == UserStatus.LOGGED_IN)
                        {
                            TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, "User logged in, start polling for tokens.");
                            NCXAuth.ncxAuth.StartTokenRefreshTask();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Restores and activates the main window and points it at the login page.
        /// </summary>
        private void ShowLoginPage()
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.Visibility = Visibility.Visible;
            mainWindow.WindowState = WindowState.Normal;
            mainWindow.Activate();
            mainWindow.frame.Source = new Uri("pack://application:,,,/Pages/LoginPage.xaml");
        }

        /// <summary>
        /// Releases the tray icon when the application exits
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Exit arguments</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.tb.Icon.Dispose();
            mainWindow.tb.Icon = null;
        }
        #endregion

        #region Tray Menu Events
        private void LoginMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowLoginPage();
        }

        private void LogoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            NCXAuth.ncxAuth?.Logout();
            mainWindow.ChangeMenu("logoutMenuItem", "loginMenuItem");
            mainWindow.MenuLogoutChange();
            mainWindow.tb.IconSource = mainWindow.trayIcon["yellowIcon"];
            mainWindow.ShowPopup(tray.MainWindow.BalloonStatusEnum.LOGGED_OUT);
        }

        // The service's CONNECTED or DISCONNECTED through the pipe swaps the menu item.
        private void ConnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NCXAuth.ncxAuth?.Connect();
        }

        private void DisconnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TrayCommands.disconnect(TrayCommands.trayWrapperPtr);
        }

        private void DiagnosticMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new Diagnostics().Show();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow().Show();
        }
        #endregion
    } // close Application
} // close namespace
