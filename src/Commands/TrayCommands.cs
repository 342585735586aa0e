using System;
using System.IO;
using System.Runtime.InteropServices;

namespace tray.Commands
{
    /// <summary>
    /// The tray's log and its calls into the client service's native tray wrapper.
    /// </summary>
    public static class TrayCommands
    {
        public enum LOGLEVEL
        {
            FATAL,
            ERROR,
            NOTICE,
            INFO,
            DEBUG
        }

        /// <summary>
        /// The wrapper's state, handed back on every call into it; set by startTrayIpc.
        /// </summary>
        public static IntPtr trayWrapperPtr;

        private static readonly object logLock = new object();
        private static StreamWriter logWriter;

        // TrayWrapper.dll on Windows, libTrayWrapper.so elsewhere.
        [DllImport("TrayWrapper", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr createTrayWrapper();

        [DllImport("TrayWrapper", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr version();

        [DllImport("TrayWrapper", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void setDiagData(IntPtr wrapper, string json);

        [DllImport("TrayWrapper", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void connect(IntPtr wrapper, string json);

        [DllImport("TrayWrapper", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void disconnect(IntPtr wrapper);

        /// <summary>
        /// Opens %LOCALAPPDATA%\Nordaria\tray.log for appending, creating its folder.
        /// </summary>
        public static void startLogger()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Nordaria");
            Directory.CreateDirectory(folder);
            logWriter = new StreamWriter(Path.Combine(folder, "tray.log"), true) { AutoFlush = true };
        }

        /// <summary>
        /// Writes one line to the log file and to the console. Every level is written: the level
        /// chosen in Diagnostics goes to the client service, which filters its own log.
        /// </summary>
        public static void trayLogger(LOGLEVEL level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            lock (logLock)
            {
                Console.WriteLine(line);
                logWriter?.WriteLine(line);
            }
        }

        public static void startTrayIpc()
        {
            trayWrapperPtr = createTrayWrapper();
            trayLogger(LOGLEVEL.NOTICE, "Tray IPC started.");
        }
    }
}
