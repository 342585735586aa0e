using System;
using System.IO;
using tray.Commands;
using Xunit;

namespace tray.Tests
{
    public class TrayCommandsTests
    {
        [Fact]
        public void TrayLoggerWritesLevelAndMessageToTheLogFile()
        {
            TrayCommands.startLogger();
            string message = "logger test " + Guid.NewGuid();

            TrayCommands.trayLogger(TrayCommands.LOGLEVEL.ERROR, message);

            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Nordaria", "tray.log");
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("[ERROR] " + message, reader.ReadToEnd());
            }
        }
    }
}
