/*
 * Builds the about text on initialization from a version string returned by the native tray
 * commands, keeps the window centred as its rendered size changes, and closes on OK.
 */
using System;
using System.Windows;
using tray.Commands;

namespace tray
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        #region AboutWindow Events
        private void Window_Initialized(object sender, EventArgs e)
        {
            // The native call returns a pointer to an ANSI string, which is copied into a managed
            // string; every "../" in it is then removed.
            string version = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(TrayCommands.version());
            string ver = version.Replace("../","");

            string msg = "NetCloud Exchange Client\nCopyright Nordaria Inc. 2022\n "+ver;
            AboutTextBox.Text = msg;
            
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            //https://stackoverflow.com/questions/72686/how-to-get-a-net-wpf-application-to-name-and-save-the-size-and-position-of-the
            base.OnRenderSizeChanged(sizeInfo);

            // Shifts by half the size change so the centre stays fixed; e.g. height 200 to 300
            // moves Top up by 50.
            if (sizeInfo.HeightChanged) Top += (sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2;
            if (sizeInfo.WidthChanged) Left += (sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
