using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace SelroVia
{
    /// <summary>
    /// Rotating file log: one file per start (Log_yyyyMMdd_HHmmss.log) in the folder given to Start,
    /// a new file when the current one passes MaxLogfileSize MB, and only the PreservedRecentFiles
    /// newest log files kept. Export zips every *.log file of the folder.
    /// </summary>
    public class Log
    {
        public enum eVerbosity
        {
            V_INFO,
            VERBOSED,
            DEBUG
        }

        private const string FilePrefix = "Log_";
        private readonly object m_lock = new object();
        private StreamWriter m_writer;

        public int PreservedRecentFiles { get; set; } = 10;

        /// <summary>
        /// In MB.
        /// </summary>
        public int MaxLogfileSize { get; set; } = 10;

        public string Folder { get; private set; }

        public string CurrentFile { get; private set; }

        public void Start(string folder)
        {
            lock (m_lock)
            {
                CloseWriter();
                Folder = folder;
                Directory.CreateDirectory(folder);
                OpenNewFile();
            }
        }

        public void Stop()
        {
            lock (m_lock)
            {
                CloseWriter();
            }
        }

        /// <summary>
        /// Lines written before Start or after Stop go to the console only.
        /// </summary>
        public void Write(string text, eVerbosity verbosity)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + verbosity + "] " + text;
            lock (m_lock)
            {
                if (m_writer == null)
                {
                    Console.WriteLine(line);
                    return;
                }
                m_writer.WriteLine(line);
                if (m_writer.BaseStream.Length > (long)MaxLogfileSize * 1024 * 1024)
                {
                    CloseWriter();
                    OpenNewFile();
                }
            }
        }

        /// <summary>
        /// Empties the current log file.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                if (m_writer != null)
                {
                    m_writer.Flush();
                    m_writer.BaseStream.SetLength(0);
                }
            }
        }

        public void Export(string zipPath)
        {
            lock (m_lock)
            {
                m_writer?.Flush();
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.GetFiles(Folder, "*.log"))
                    {
                        ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileName(file));
                        using (Stream src = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        using (Stream dst = entry.Open())
                        {
                            src.CopyTo(dst);
                        }
                    }
                }
            }
        }

        private void OpenNewFile()
        {
            string name = FilePrefix + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".log";
            CurrentFile = Path.Combine(Folder, name);
            FileStream fs = new FileStream(CurrentFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            m_writer = new StreamWriter(fs, Encoding.UTF8) { AutoFlush = true };

            // The names hold the creation time, so the name order is the age order.
            foreach (string old in Directory.GetFiles(Folder, FilePrefix + "*.log").OrderByDescending(f => f).Skip(Math.Max(1, PreservedRecentFiles)))
            {
                try
                {
                    File.Delete(old);
                }
                catch { }
            }
        }

        private void CloseWriter()
        {
            m_writer?.Dispose();
            m_writer = null;
        }
    }
}
