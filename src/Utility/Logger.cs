/*
 * Keeps one process-wide log writer that appends timestamped lines to a file in the application
 * folder, named with the run's start time. A lock serializes writing, flushing and disposal.
 */
using System;
using System.IO;

namespace TTCleanStates.Utility
{
    /// <summary>
    /// Writes the run's log to "&lt;start time&gt;_TTCleanStates.log" in the application directory.
    /// Lines written after Dispose are dropped.
    /// </summary>
    public sealed class Logger : IDisposable
    {
        private static readonly Logger instance = new Logger();

        private readonly object sync = new object();
        private StreamWriter writer;

        private Logger()
        {
            string logFilePath = Path.Combine(Helpers.ApplicationDirectory, Helpers.StartUpTimeStampAsFileName + "_TTCleanStates.log");
            // The file is opened in append mode, and output is buffered, so lines may reach the
            // file only on FlushIt or Dispose.
            writer = new StreamWriter(logFilePath, true);
        }

        public static Logger Instance
        {
            get { return instance; }
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(Exception ex, string message)
        {
            Write("ERROR", message + " " + ex);
        }

        public void FlushIt()
        {
            lock (sync)
            {
                writer?.Flush();
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                writer?.Dispose();
                // Nulling the writer turns later Write and FlushIt calls into no-ops instead of
                // failing on a disposed stream.
                writer = null;
            }
        }

        private void Write(string level, string message)
        {
            lock (sync)
            {
                // Each line holds the local time to the millisecond, the level in brackets, then
                // the message.
                writer?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
            }
        }
    }
}
