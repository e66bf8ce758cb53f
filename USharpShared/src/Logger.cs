/*
 * Optional file logging built on System.Diagnostics.Trace. logConfig must run first: when enabled
 * it makes sure C:\logs exists, archives an oversized log and attaches a file listener. log then
 * sends timestamped lines to every Trace listener, whether or not file logging is on, and
 * closeLogs flushes and closes Trace at shutdown.
 */
using System;
using System.Diagnostics;

namespace USharpShared
{
    public class Logger
    {
        private static bool mEnableFileLogging;

        public static void logConfig(bool enableFileLogging, string logFileName)
        {
            mEnableFileLogging = enableFileLogging;

            if (mEnableFileLogging)
            {
                if ((System.IO.Directory.Exists("C:\\logs") == false))
                {
                    //Create directory if it does not exist
                    System.IO.Directory.CreateDirectory("C:\\logs");
                }

                String logPath = "C:\\logs\\" + logFileName;

                

                //Archive file if size is too large (10 MB)
                if ((System.IO.File.Exists(logPath) == true) && (new System.IO.FileInfo(logPath).Length > 10000000))
                {
                    //Get Unique archive name
                    int idx = 1;
                    
                    // Probes numbered suffixes from 1 upward; if app.log.1 and app.log.2 already
                    // exist, the loop stops at app.log.3.
                    String archPath = logPath + "." + idx;
                    while (System.IO.File.Exists(archPath) == true)
                    {
                        idx += 1;
                        archPath = logPath + "." + idx;
                    }

                    //Archive file
                    SharedUtils.Copy(logPath, archPath);
                    System.IO.File.Delete(logPath);
                }


                Trace.Listeners.Add(new TextWriterTraceListener(logPath, "myListener"));
                // AutoFlush pushes each line to disk as it is written, so the output survives an
                // abrupt exit.
                Trace.AutoFlush = true;
            }
        }

        public static void log(String s)
        {
            // The timestamp uses a 12-hour clock with milliseconds and an AM/PM marker.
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
}
