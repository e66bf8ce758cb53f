/*
 * Static trace logging with optional file output, plus a stopwatch singleton. logConfig must run
 * first to attach a file listener under C:\logs, rolling an oversized file aside. log writes
 * timestamped lines through System.Diagnostics.Trace to whatever listeners exist. closeLogs
 * flushes and closes them only when file logging was turned on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace USharpShared
{
    public class Logger
    {
        /// <summary>
        /// Set by logConfig and read by closeLogs, so closing never touches Trace when file logging
        /// was off.
        /// </summary>
        private static bool mEnableFileLogging;
        // Call this configuration as the app starts so we can log on trace,
        // and by  default we dont'
        public static void logConfig(bool enableFileLogging, 
                                     string   logFileName)
        {
            mEnableFileLogging = enableFileLogging;           // remember flag so we can check on close
            if (mEnableFileLogging)
            {
                if (!Directory.Exists("C:\\logs"))
                {
                    Directory.CreateDirectory("C:\\logs");
                }

                string logFile = "C:\\logs\\" + logFileName;

                FileInfo fi = new FileInfo(logFile);

                // When the log file grows too big, move it aside to the first free numbered name and start a new one
                if (File.Exists(logFile) && (fi.Length > 10000000))
                {
                    // For example, if app.log exceeds 10,000,000 bytes and app.log.1 and app.log.2
                    // exist, it is copied to app.log.3 and then deleted, so the listener starts a
                    // fresh file.
                    int index = 1;

                    string newFileName = logFile + "." + index;

                    while (File.Exists(newFileName))
                    {
                        index++;
                        newFileName = logFile + "." + index;
                    }

                    SharedUtils.Copy(logFile, newFileName);

                    File.Delete(logFile);
                }

                Trace.Listeners.Add(new TextWriterTraceListener(logFile, "myListener"));
                // AutoFlush writes each line straight to the file, so lines already logged reach
                // disk even if closeLogs never runs.
                Trace.AutoFlush = true;
            }
        }

        public static void log(string s)
        {
            // The timestamp uses a 12-hour clock with milliseconds and AM/PM, followed by the
            // message.
            Trace.WriteLine(System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt") + ": " + s);
        }

        public static void closeLogs()
        {
            if (mEnableFileLogging)
            {
                Trace.Flush();
                Trace.Close();
            }
        }
    }

    /// <summary>
    /// A process-wide singleton: Lazy builds the one instance on first access to Instance and is
    /// thread-safe by default.
    /// </summary>
    public class PerformanceLogger
    {
        private Stopwatch stopwatch;

        private PerformanceLogger()
        {
            stopwatch = new Stopwatch();
        }

        private static readonly Lazy<PerformanceLogger> instance = new Lazy<PerformanceLogger>(() => new PerformanceLogger());
        public static PerformanceLogger Instance => instance.Value;

        /// <summary>
        /// Reset before Start makes each measurement begin at zero. StopElapsedTime also resets, so
        /// elapsed time can only be read while the stopwatch runs.
        /// </summary>
        public void StartElapsedTime()
        {
            stopwatch.Reset();
            stopwatch.Start();
        }

        public void StopElapsedTime()
        {
            stopwatch.Stop();
            stopwatch.Reset();
        }

        public void Log(string message)
        {
            if (stopwatch.IsRunning)
            {
                var totalSeconds = stopwatch.Elapsed.TotalSeconds;
            }
        }
    }
}
