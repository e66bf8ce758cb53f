/*
 * Imports an update archive into the local firmware stores on a worker thread and reports back to
 * the thread that started it. ImportMupFile clears the previous import, records the path and
 * starts RunImport. RunImport unwraps a signed file into a temporary .xmup through OpenSignedFile,
 * then ReadArchive walks the index and calls CheckFirmware for each entry, keeping one entry per
 * model by CompareVersions. Results are gathered in locals and published in a single Raise action,
 * which sets the details, flexible models, LastError, m_isRunning and MupReady together before the
 * events fire.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using DorroVan.FileTransfer;
using SelroVia;
using SMUP;

namespace DorroVan.Fup
{
    /// <summary>
    /// Import and check of an update file into the stores of the local FTP/TFTP servers.
    /// A .mup/.xmup file is a zip archive holding the firmware files and an index "mup.xml":
    /// &lt;MUP&gt;&lt;FUP model="..." version="x.y.z" file="..." protocol="ftp|tftp" md5="..." flex="..."/&gt;...&lt;/MUP&gt;.
    /// A .smup file is a signed (and possibly encrypted) .xmup: it is verified and opened with
    /// SMUP/UPEM against the root certificate RootCa.pem next to the program, then read the same way.
    /// Each firmware is checked (version form, presence, MD5) and copied to the store of its protocol;
    /// the result is one FtpInformation per model (the highest version when a model comes twice).
    /// The import runs on a worker thread; the progress and result events are raised on the thread
    /// that started it (its SynchronizationContext), or on the worker when there is none.
    /// </summary>
    public partial class FWCheckManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Receives success plus the error text, which is empty on success.
        /// </summary>
        public delegate void ImportResultEventHandler(bool success, string message);

        /// <summary>
        /// Progress is a percentage from 0 to 100.
        /// </summary>
        public delegate void ImportProgressEventHandler(double progress);

        public event ImportResultEventHandler ImportResultEvent;

        public event ImportProgressEventHandler ImportProgressEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public const string IndexName = "mup.xml";
        public const string RootCaFileName = "RootCa.pem";

        /// <summary>
        /// Guards the lazy creation of the single shared instance in Instance.
        /// </summary>
        private static readonly object m_instanceLock = new object();
        private static FWCheckManager m_instance;

        private bool m_importAllowed;
        private bool m_mupReady;
        /// <summary>
        /// Volatile because it is set on the caller thread and cleared inside the result action,
        /// which runs on the worker thread when no SynchronizationContext exists.
        /// </summary>
        private volatile bool m_isRunning;
        /// <summary>
        /// Replaced as a whole rather than edited, both in Clear and in the result action, so a
        /// copy taken through FupDetails never sees a half-built list.
        /// </summary>
        private List<FtpInformation> m_fupDetails = new List<FtpInformation>();

        public static FWCheckManager Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so two threads can't
                // each build an instance.
                lock (m_instanceLock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new FWCheckManager();
                    }
                    return m_instance;
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // Raised on whichever thread sets the property; for MupReady that is the thread the
            // result action runs on.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties
        public bool ImportAllowed
        {
            get { return m_importAllowed; }
            set
            {
                m_importAllowed = value;
                NotifyPropertyChanged("ImportAllowed");
            }
        }

        /// <summary>
        /// True when the last import succeeded: every firmware of the file is in the store.
        /// </summary>
        public bool MupReady
        {
            get { return m_mupReady; }
            private set
            {
                m_mupReady = value;
                NotifyPropertyChanged("MupReady");
            }
        }

        public bool IsRunning
        {
            get { return m_isRunning; }
        }

        /// <summary>
        /// Used only in the details text of checked entries; left empty, that address has no host
        /// part.
        /// </summary>
        public string LocalNetworkIp { get; set; } = string.Empty;

        /// <summary>
        /// The entries of the last import (also those that failed their check).
        /// </summary>
        public List<FtpInformation> FupDetails
        {
            // Returns a copy so callers can't add or remove stored entries; the FtpInformation
            // objects themselves are shared.
            get { return new List<FtpInformation>(m_fupDetails); }
        }

        /// <summary>
        /// The path of the update file of the last import.
        /// </summary>
        public string SelectedFup { get; private set; } = string.Empty;

        /// <summary>
        /// Empty after a successful import; set in the same action that raises the result events.
        /// </summary>
        public string LastError { get; private set; } = string.Empty;
        #endregion

        /// <summary>
        /// Forgets the last import and removes its firmware files from the stores.
        /// </summary>
        public void Clear()
        {
            // Each file is deleted on its own; a failure is logged and the loop goes on, so one
            // locked file doesn't keep the others in the store.
            foreach (FtpInformation info in m_fupDetails)
            {
                try
                {
                    // Entries with no file name have nothing on disk to remove.
                    if (!string.IsNullOrEmpty(info.FileName))
                    {
                        File.Delete(Path.Combine(FtpInformation.GetLocalServerPath(info.Protocol), info.FileName));
                    }
                }
                catch (Exception e)
                {
                    Utils.LogException(e);
                }
            }
            m_fupDetails = new List<FtpInformation>();
            FupInfo.Models_Flexable.Clear();
            SelectedFup = string.Empty;
            // MupReady drops to false before a new import starts, so listeners never see a stale
            // ready state while the next file is checked.
            MupReady = false;
        }

        /// <summary>
        /// Starts the import of path; the outcome comes through ImportResultEvent. A second call
        /// while one runs is ignored.
        /// </summary>
        public void ImportMupFile(string path)
        {
            // Only one import at a time; the flag is cleared only in the result action of
            // RunImport.
            if (m_isRunning)
            {
                Utils.LogV("ImportMupFile ignored: an import is running");
                return;
            }

            m_isRunning = true;
            // Runs on the caller thread and deletes the previous import's firmware files before
            // the new file is read, so a failed import leaves no firmware in the stores.
            Clear();
            LastError = string.Empty;
            SelectedFup = path;

            // Captured here because SynchronizationContext.Current on the new thread would be
            // null; a caller with no context gets its events on the worker thread.
            SynchronizationContext context = SynchronizationContext.Current;
            // A background thread, so a running import doesn't keep the process alive on exit.
            Thread worker = new Thread(() => RunImport(path, context)) { IsBackground = true, Name = "MUP import" };
            worker.Start();
        }

        private void RunImport(string path, SynchronizationContext context)
        {
            List<FtpInformation> entries = new List<FtpInformation>();
            // Holds the first failure; later steps run only while it is still FUP_VALID.
            eFupCheck check = eFupCheck.FUP_VALID;
            string error = string.Empty;
            string tempFile = null;

            try
            {
                Utils.LogN("Importing update file '" + path + "'");
                RaiseProgress(context, 0);

                // The ?? lets a null path reach the File.Exists check and be reported as an
                // invalid path name instead of throwing here.
                string ext = Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
                if (!File.Exists(path) || (ext != ".smup" && ext != ".xmup" && ext != ".mup"))
                {
                    check = eFupCheck.FUP_INVALID_PATHNAME;
                    error = "Invalid update file: " + path;
                }
                else
                {
                    string archive = path;
                    if (ext == ".smup")
                    {
                        // A fresh name can't clash with another temporary file; it is deleted in
                        // the finally block whatever the outcome.
                        tempFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xmup");
                        error = OpenSignedFile(path, tempFile);
                        archive = tempFile;
                        // OpenSignedFile returns an empty string on success, so any text means the
                        // signature step failed.
                        if (error.Length > 0)
                        {
                            check = eFupCheck.FUP_INVALID_CONTENT;
                        }
                    }
                    RaiseProgress(context, 10);

                    if (check == eFupCheck.FUP_VALID)
                    {
                        // ReadArchive reports 0 to 100 over its entries, mapped here onto 10 to
                        // 100: with 4 entries, finishing the second gives 50, shown as 10 + 50 ×
                        // 0.9 = 55.
                        check = ReadArchive(archive, entries, p => RaiseProgress(context, 10 + p * 0.9), out error);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
                // Any exception, such as a corrupt zip or bad XML in the index, ends as
                // FUP_INVALID_CONTENT with the exception message as the error.
                check = eFupCheck.FUP_INVALID_CONTENT;
                error = e.Message;
            }
            finally
            {
                if (tempFile != null)
                {
                    // Errors deleting the temporary file are swallowed so they can't replace the
                    // import's own result.
                    try { File.Delete(tempFile); } catch { }
                }
            }

            // A readable file still counts as failed when it holds no entries or when any entry
            // failed CheckFirmware; failed entries stay in FupDetails with their reason.
            bool success = check == eFupCheck.FUP_VALID && entries.Count > 0 && entries.All(x => x.Tested);
            // Only when the file itself was fine does a general error text need setting; otherwise
            // error already holds the cause.
            if (check == eFupCheck.FUP_VALID && !success)
            {
                error = entries.Count == 0 ? "The update file holds no firmware" : "Some firmware of the update file failed its check";
            }
            Utils.LogN("Update file import " + (success ? "completed: " + entries.Count + " models" : "failed (" + check + "): " + error));

            // All shared state changes inside this one action, so listeners see details, flags and
            // events in one consistent order; m_isRunning is cleared before the events, so a
            // handler may start another import.
            Raise(context, () =>
            {
                m_fupDetails = entries;
                FupInfo.Models_Flexable.Clear();
                // Only models whose firmware passed and that carry a flex attribute are listed.
                FupInfo.Models_Flexable.AddRange(entries.Where(x => x.Tested && !string.IsNullOrEmpty(x.FlexOptions)).Select(x => x.DestinationModel));
                LastError = error;
                m_isRunning = false;
                MupReady = success;
                // The final 100 is sent even after a failure, so a progress display always
                // completes.
                ImportProgressEvent?.Invoke(100.0);
                ImportResultEvent?.Invoke(success, error);
            });
        }

        /// <summary>
        /// Reads the index of the archive and checks and stores each firmware in it; progress goes
        /// from 0 to 100 over the entries.
        /// </summary>
        private eFupCheck ReadArchive(string archivePath, List<FtpInformation> entries, Action<double> progress, out string error)
        {
            error = string.Empty;
            // The archive stays open until every entry is checked, since CheckFirmware extracts
            // from it.
            using (ZipArchive zip = ZipFile.OpenRead(archivePath))
            {
                // The index must sit at the archive root; its name is compared without case.
                ZipArchiveEntry index = zip.Entries.FirstOrDefault(e => e.FullName.Equals(IndexName, StringComparison.OrdinalIgnoreCase));
                if (index == null)
                {
                    error = "Index " + IndexName + " not found";
                    return eFupCheck.FUP_INVALID_CONTENT;
                }

                XmlDocument doc = new XmlDocument();
                using (Stream s = index.Open())
                {
                    doc.Load(s);
                }

                // Only FUP elements directly under the MUP root are read; an index with none
                // returns FUP_VALID with an empty list, which RunImport turns into a failure.
                XmlNodeList fups = doc.SelectNodes("/MUP/FUP");
                int done = 0;
                foreach (XmlElement fup in fups)
                {
                    FtpInformation info = CheckFirmware(zip, fup);
                    // One entry per model: a later FUP for the same model replaces the kept one
                    // only when its version is strictly higher, e.g. 1.2.10 replaces 1.2.9, while
                    // an equal version keeps the first.
                    FtpInformation same = entries.FirstOrDefault(x => x.DestinationModel == info.DestinationModel);
                    if (same == null)
                    {
                        entries.Add(info);
                    }
                    else if (CompareVersions(info.FileVersion, same.FileVersion) > 0)
                    {
                        Utils.LogV("Model " + info.DestinationModel + ": " + info.FileVersion + " replaces " + same.FileVersion);
                        // Replacing in place keeps the model at the position of its first
                        // appearance.
                        entries[entries.IndexOf(same)] = info;
                    }
                    else
                    {
                        Utils.LogV("Model " + info.DestinationModel + ": " + info.FileVersion + " ignored, " + same.FileVersion + " kept");
                    }
                    // Pre-increment so the last entry reports exactly 100: with 4 entries the
                    // steps are 25, 50, 75, 100.
                    progress(100.0 * ++done / fups.Count);
                }
            }
            return eFupCheck.FUP_VALID;
        }

        /// <summary>
        /// Only the start is anchored, so a version such as 1.2.3-rc passes; it must begin with
        /// three dot-separated numbers.
        /// </summary>
        private static readonly Regex VersionForm = new Regex(@"^\d+\.\d+\.\d+");

        private FtpInformation CheckFirmware(ZipArchive zip, XmlElement fup)
        {
            // Path.GetFileName drops any folder part of the file attribute, so every firmware
            // lands directly in its store folder; any protocol other than tftp, including a
            // missing one, means ftp.
            FtpInformation info = new FtpInformation
            {
                DestinationModel = fup.GetAttribute("model"),
                FileVersion = fup.GetAttribute("version"),
                FileName = Path.GetFileName(fup.GetAttribute("file")),
                Protocol = fup.GetAttribute("protocol").Equals("tftp", StringComparison.OrdinalIgnoreCase) ? FtpInformation.ProtocolType.tftp : FtpInformation.ProtocolType.ftp,
                FlexOptions = fup.GetAttribute("flex"),
                Tested = false
            };
            // GetAttribute returns an empty string for an absent attribute, so md5 is never null
            // and an empty value turns the hash check off.
            string md5 = fup.GetAttribute("md5");

            eFupCheck check = eFupCheck.FUP_VALID;
            string details = string.Empty;
            // The entry is looked up by the full, case-sensitive path from the attribute, while
            // the stored name uses only its last part.
            ZipArchiveEntry file = zip.Entries.FirstOrDefault(e => e.FullName == fup.GetAttribute("file"));

            // Checks run in the order version, presence, hash; the first failure sets check and
            // details, and the later checks are skipped.
            if (string.IsNullOrEmpty(info.DestinationModel) || !VersionForm.IsMatch(info.FileVersion))
            {
                check = eFupCheck.FUP_INVALID_VERSION;
                details = "Invalid model or version <" + info.DestinationModel + "> <" + info.FileVersion + ">";
            }
            else if (file == null || string.IsNullOrEmpty(info.FileName))
            {
                check = eFupCheck.FUP_INVALID_PATHNAME;
                details = "Firmware file <" + fup.GetAttribute("file") + "> not found";
            }
            else
            {
                string store = FtpInformation.GetLocalServerPath(info.Protocol);
                Directory.CreateDirectory(store);
                string target = Path.Combine(store, info.FileName);
                // Overwrites a file of the same name in the store; the hash is then taken from the
                // extracted copy on disk.
                file.ExtractToFile(target, true);

                string hash = ComputeMd5(target);
                if (md5.Length > 0 && !md5.Equals(hash, StringComparison.OrdinalIgnoreCase))
                {
                    // A mismatching file is removed so the store never keeps firmware that failed
                    // its check.
                    File.Delete(target);
                    check = eFupCheck.FUP_INVALID_CONTENT;
                    details = "MD5 mismatch for <" + info.FileName + ">: expected " + md5 + ", found " + hash;
                }
                else
                {
                    info.Tested = true;
                    details = "Model: " + info.DestinationModel + "\r\nVersion: " + info.FileVersion + "\r\nFile: " + info.FileName +
                              " (" + file.Length + " bytes)\r\nMD5: " + hash + "\r\nServer: " + info.Protocol + "://" + LocalNetworkIp + ":" +
                              FtpInformation.GetLocalServerPort(info.Protocol) + "/" + info.FileName;
                }
            }

            // Failed entries carry the check name as a prefix, e.g. "FUP_INVALID_PATHNAME:
            // Firmware file <...> not found".
            info.FupDetails = check == eFupCheck.FUP_VALID ? details : check + ": " + details;
            return info;
        }

        private static string ComputeMd5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                // Lowercase hex, two digits per byte (32 characters); the comparison in
                // CheckFirmware ignores case, so an uppercase md5 attribute also matches.
                return string.Concat(md5.ComputeHash(fs).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Compares the x.y.z parts of two versions (missing or unreadable parts count as 0).
        /// </summary>
        internal static int CompareVersions(string a, string b)
        {
            // Both sides always have three numbers, so versions of different lengths compare:
            // "2.1" against "2.1.0" gives 0.
            int[] pa = VersionParts(a);
            int[] pb = VersionParts(b);
            for (int i = 0; i < 3; i++)
            {
                if (pa[i] != pb[i])
                {
                    // Numeric rather than text comparison: 1.10.0 is higher than 1.9.0.
                    return pa[i].CompareTo(pb[i]);
                }
            }
            return 0;
        }

        internal static int[] VersionParts(string version)
        {
            int[] parts = new int[3];
            // Splitting also on '-' and ' ' cuts suffixes off: "2.0.5-rc1" gives 2, 0, 5, and
            // "2.0-rc" gives 2, 0, 0 because "rc" fails to parse; a null version gives 0, 0, 0.
            string[] fields = (version ?? string.Empty).Split('.', '-', ' ');
            for (int i = 0; i < 3 && i < fields.Length; i++)
            {
                // TryParse writes 0 into the slot when a field isn't a number.
                int.TryParse(fields[i], out parts[i]);
            }
            return parts;
        }

        /// <summary>
        /// Verifies the signature of a .smup and writes its content to output; returns the error, or
        /// an empty string.
        /// </summary>
        private string OpenSignedFile(string path, string output)
        {
            // The certificate is looked up beside the assembly, not in the working folder, so it
            // is found wherever the program is started from.
            string rootCaPath = Path.Combine(Path.GetDirectoryName(typeof(FWCheckManager).Assembly.Location), RootCaFileName);
            if (!File.Exists(rootCaPath))
            {
                return "Root certificate " + RootCaFileName + " not found";
            }

            // The PEM text is passed rather than its path; FileOut names where the opened content
            // is written, which RunImport then reads as a zip.
            SMUP_Helper.VerifyParams args = new SMUP_Helper.VerifyParams(path, File.ReadAllText(rootCaPath), false)
            {
                FileOut = output
            };
            try
            {
                // A false result and an exception both come back as text, so RunImport treats both
                // as FUP_INVALID_CONTENT.
                return SMUP_Helper.Verify(args) ? string.Empty : "Signature check failed";
            }
            catch (Exception e)
            {
                Utils.LogException(e);
                return "Signature check failed: " + e.Message;
            }
        }

        private void RaiseProgress(SynchronizationContext context, double progress)
        {
            // Goes through Raise, so on a context these updates are queued in the order posted,
            // ahead of the final result.
            Raise(context, () => ImportProgressEvent?.Invoke(progress));
        }

        private static void Raise(SynchronizationContext context, Action action)
        {
            if (context != null)
            {
                // Post doesn't wait: the worker goes on, and the state changed inside the action
                // is seen only once the starting thread runs it.
                context.Post(_ => action(), null);
            }
            else
            {
                // Without a context the action runs at once on the worker thread, so event
                // handlers must marshal to their own thread.
                action();
            }
        }
    }
}
