/*
 * Lets the user pick one of four log level names. Submitting stores the choice in App.appLogLevel,
 * sends it to the native side as a one-key JSON object, and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using tray.Commands;

namespace tray
{
    /// <summary>
    /// Interaction logic for Diagnostics.xaml
    /// </summary>
    public partial class Diagnostics : Window
    {
        #region Diagnostic Variables
        readonly string[] logLevels = { "INFO", "DEBUG", "NOTICE", "ERROR" };
        Dictionary<string, string> diagnosticsJson = new Dictionary<string, string>{};
        string logLevelToSet = "";
        #endregion
        public Diagnostics()
        {
            InitializeComponent();
            this.logLevelComboBox.ItemsSource = this.logLevels;
            // The current level is matched in upper case, so "debug" selects index 1. An unknown
            // or empty level gives -1, which leaves nothing selected and logLevelToSet empty until
            // the user picks a level.
            logLevelComboBox.SelectedIndex = Array.IndexOf(logLevels, App.appLogLevel.ToUpper());
        }

        private void logLevelComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.logLevelToSet = e.AddedItems[0].ToString();
        }

        #region Diagnostics Events
        private void SubmitButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, "Log level to set: " + logLevelToSet);

            App.appLogLevel = logLevelToSet;
            // The level is lower-cased here, so choosing DEBUG sends {"logLevel":"debug"}.
            this.diagnosticsJson["logLevel"] = logLevelToSet.ToLower();
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(this.diagnosticsJson);
            TrayCommands.setDiagData(TrayCommands.trayWrapperPtr, json);

            Close();
        }

        private void CancelButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
