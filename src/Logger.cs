/*
 * Writes the program's log under the common application data folder. Logger is a lazily created
 * singleton, and its one lock object guards both its creation and every file operation, so lines
 * from different threads do not interleave. Each write creates the folder if needed, appends one
 * timestamped line and ignores any error. QBWCLogger formats error reports, adding the code,
 * application, version and source place when these are set, and passes them to Logger.
 */
using System;
using System.IO;

namespace QBWebConnector
{
    /// <summary>
    /// The program's log: timestamped lines appended to the file FrmMain prepares at start-up.
    /// </summary>
    public class Logger
    {
        private static Logger instance;
        /// <summary>
        /// Shared by getLogger and by the file methods; while one thread rolls over or clears the
        /// log, any write waits until it is done.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>
        /// The same file as FrmMain.logFileName, built with the platform's separators.
        /// </summary>
        public static readonly string LogFileName = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Intuit", "QBWebConnector", "log", "QWCLog.txt");

        private Logger()
        {
        }

        public static Logger getLogger()
        {
            lock (sync)
            {
                if (instance == null)
                {
                    instance = new Logger();
                }
                return instance;
            }
        }

        public void log(string method, string text)
        {
            write(method + " : " + text);
        }

        public void log(string text)
        {
            write(text);
        }

        /// <summary>
        /// Moves the current log aside (QWCLog.bak, replacing an older one) and starts a new log.
        /// </summary>
        public void RollOverLogFile()
        {
            lock (sync)
            {
                try
                {
                    // Same folder and name with the extension swapped, so QWCLog.txt is moved
                    // aside as QWCLog.bak.
                    string backup = Path.ChangeExtension(LogFileName, ".bak");
                    if (File.Exists(backup))
                    {
                        // The attribute is reset first because File.Delete and File.Move fail on a
                        // read-only file. The old backup is deleted before the move, since
                        // File.Move throws if the target exists.
                        File.SetAttributes(backup, FileAttributes.Normal);
                        File.Delete(backup);
                    }
                    if (File.Exists(LogFileName))
                    {
                        File.SetAttributes(LogFileName, FileAttributes.Normal);
                        File.Move(LogFileName, backup);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
                    // The new log starts with a two-line header. Any failure in these steps is
                    // swallowed, leaving the files in whatever state they reached.
                    File.WriteAllText(LogFileName, "QBWebConnector Log" + Environment.NewLine + "------------------" + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        public void clearLog()
        {
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
                    // Empties the file without the header that RollOverLogFile writes.
                    File.WriteAllText(LogFileName, "");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Opens the log with the program the system associates with text files.
        /// </summary>
        public void viewLog()
        {
            URLHandler.LaunchBrowser(LogFileName);
        }

        private void write(string line)
        {
            lock (sync)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
                    // Each line is the date as eight digits, a dot, the 24-hour time, a tab and
                    // then the text.
                    File.AppendAllText(LogFileName, DateTime.Now.ToString("yyyyMMdd.HH:mm:ss") + "\t" + line + Environment.NewLine);
                }
                catch (Exception)
                {
                    // A log that cannot be written must not stop the program.
                }
            }
        }
    }
}

namespace Logger
{
    /// <summary>
    /// Error reports with their number, method and source; they go to the program's log.
    /// </summary>
    public class QBWCLogger
    {
        /// <summary>
        /// Created with the class and never replaced; its application name and version are
        /// process-wide and apply to every later report.
        /// </summary>
        private static readonly QBWCLogger instance = new QBWCLogger();
        private string productVersion = "";
        private string appName = "";

        public static QBWCLogger Instance
        {
            get { return instance; }
        }

        public void SetProductVersion(string version)
        {
            productVersion = version;
        }

        public void setAppName(string name)
        {
            appName = name;
        }

        public void LogError(int code, string msg)
        {
            write("ERROR", code, msg, null, null, 0);
        }

        public void LogError(int code, string msg, string method)
        {
            write("ERROR", code, msg, method, null, 0);
        }

        public void LogError(int code, string msg, string method, string file, int line)
        {
            write("ERROR", code, msg, method, file, line);
        }

        public void LogError(string msg)
        {
            write("ERROR", 0, msg, null, null, 0);
        }

        public void LogError(string msg, string detail)
        {
            write("ERROR", 0, msg + " " + detail, null, null, 0);
        }

        public void LogFatalError(int code, string msg, string method, string file, int line)
        {
            write("FATAL", code, msg, method, file, line);
        }

        private void write(string kind, int code, string msg, string method, string file, int line)
        {
            // Example: LogError(85, "msg") gives "ERROR QBWC85: msg"; a code of 0 drops the
            // number, giving "ERROR: msg". An empty appName or productVersion leaves out its
            // bracket.
            string text = kind + (code != 0 ? " QBWC" + code : "") + ": " + msg;
            if (appName != "") text += " [application: " + appName + "]";
            if (productVersion != "") text += " [version: " + productVersion + "]";
            // The line number is added only together with a file name; the overloads without a
            // file pass 0 for it.
            if (file != null) text += " [" + file + ":" + line + "]";
            // Without a method the entry is tagged QBWCLogger, so LogError("x") is logged as
            // "QBWCLogger : ERROR: x".
            QBWebConnector.Logger.getLogger().log(method ?? "QBWCLogger", text);
        }
    }
}
