using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using static tray.Commands.TrayCommands;

namespace tray.Commands
{
    /// <summary>
    /// Reads the AO domain from the registry and serves the pipe on which the client service
    /// reports its state. Holds no WPF-typed field: the window is reached only on the UI thread.
    /// </summary>
    public class TrayPipeServer
    {
        public const string registryKey = @"SOFTWARE\Nordaria\Tray";
        public const string pipeName = "NordariaTray";

        /// <summary>
        /// Host (and port) of the authorization service; null when the registry holds none.
        /// </summary>
        public static string AO_domain;

        public void ReadAORegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                AO_domain = key?.GetValue("AO_domain") as string;
            }

            if (AO_domain == null)
            {
                trayLogger(LOGLEVEL.ERROR, string.Format("No AO_domain value under HKEY_LOCAL_MACHINE\\{0}", registryKey));
            }
            else
            {
                trayLogger(LOGLEVEL.NOTICE, string.Format("AO domain read from the registry: {0}", AO_domain));
            }
        }

        public void StartPipeServer()
        {
            Thread pipeThread = new Thread(ServePipe) { IsBackground = true, Name = "TrayPipeServer" };
            pipeThread.Start();
        }

        /// <summary>
        /// One client at a time; the pipe opens again after each client leaves.
        /// </summary>
        private void ServePipe()
        {
            trayLogger(LOGLEVEL.NOTICE, string.Format("Pipe server listening on {0}", pipeName));
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.In, 1))
                    {
                        pipe.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipe))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                HandleStatusLine(line);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    trayLogger(LOGLEVEL.ERROR, "Pipe server error: " + ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// A line is STATUS or STATUS:message, STATUS a name of MainWindow.BalloonStatusEnum.
        /// </summary>
        private void HandleStatusLine(string line)
        {
            string[] parts = line.Split(new[] { ':' }, 2);
            string message = parts.Length > 1 ? parts[1] : "";
            trayLogger(LOGLEVEL.NOTICE, "Client service reported: " + line);

            if (!Enum.IsDefined(typeof(MainWindow.BalloonStatusEnum), parts[0]))
            {
                trayLogger(LOGLEVEL.ERROR, "Unknown status from the client service: " + parts[0]);
                return;
            }
            MainWindow.BalloonStatusEnum status = (MainWindow.BalloonStatusEnum)Enum.Parse(typeof(MainWindow.BalloonStatusEnum), parts[0]);

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MainWindow wnd = (MainWindow)Application.Current.MainWindow;
                switch (status)
                {
                    case MainWindow.BalloonStatusEnum.CONNECTED:
                        wnd.tb.IconSource = wnd.trayIcon["greenIcon"];
                        wnd.ChangeMenu("connectMenuItem", "disconnectMenuItem");
                        break;
                    case MainWindow.BalloonStatusEnum.DISCONNECTED:
                        wnd.tb.IconSource = wnd.trayIcon["disconnected"];
                        wnd.ChangeMenu("disconnectMenuItem", "connectMenuItem");
                        break;
                    case MainWindow.BalloonStatusEnum.ERROR:
                        wnd.tb.IconSource = wnd.trayIcon["redIcon"];
                        break;
                }
                wnd.ShowPopup(status, message);
            }));
        }
    }
}
