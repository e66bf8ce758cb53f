/*
 * Process-wide stopwatch, created lazily on the first Instance access. StartElapsedTime restarts
 * timing from zero. Log writes the message plus elapsed seconds to debug output only while timing
 * runs. StopElapsedTime stops and zeroes the stopwatch, which silences Log until the next start.
 */
using System;
using System.Diagnostics;

namespace USharpShared
{
    public class PerformanceLogger
    {
        private static readonly Lazy<PerformanceLogger> instance = new Lazy<PerformanceLogger>(() => { return new PerformanceLogger(); });
        private Stopwatch stopwatch;

        private PerformanceLogger() {
            this.stopwatch = new Stopwatch();
        }

        public static PerformanceLogger Instance { get { return instance.Value; } }

        public void StartElapsedTime() {
            this.stopwatch.Reset();
            this.stopwatch.Start();
        }

        public void StopElapsedTime() {
            this.stopwatch.Stop();
            this.stopwatch.Reset();
        }

        public void Log(String message) {
            if(this.stopwatch.IsRunning) {
                var elapsedSeconds = stopwatch.Elapsed.TotalSeconds;
                System.Diagnostics.Debug.WriteLine(message + " Elapsed seconds: " + elapsedSeconds);
            }
        }

    }
}
