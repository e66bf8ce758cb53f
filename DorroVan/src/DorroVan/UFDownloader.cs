/*
 * Fetches the cloud's list of update files and downloads one of them, each on a thread-pool task
 * that reports through a callback. GetCloudList builds the address with BaseUrl, which also stores
 * it in m_lastBaseUrl, and DownloadFile reuses that stored address, so a list request must come
 * first. A download streams into a ".part" file that is renamed into place only when complete, and
 * each finished download is recorded in a static history under m_historyLock. ParseCloudList uses
 * that history to point list entries at copies already on disk, and the history is saved and
 * loaded as XML across runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using USharpShared;

namespace SelroVia
{
    /// <summary>
    /// Update files offered by the cloud: the list (GET https://{host}/tool/{api}/updatefiles?level={runtime level},
    /// a JSON array of entries) and the download of one file (GET .../{api}/updatefiles/{UID}) with
    /// progress. The host is the cloud of the region the caller was started with ("0", "1"), as
    /// BrinoRex chooses it. Files downloaded before are remembered in a download history, so the list
    /// points at the copy already on disk.
    /// </summary>
    public class UFDownloader
    {
        /// <summary>
        /// Invoked on a thread-pool thread, not on the caller's; the list is empty on any failure.
        /// </summary>
        public delegate void CloudListCallback(eUFResult result, List<UFInfo> cloudList);

        /// <summary>
        /// Invoked on a thread-pool thread with the object passed in; its LocalPath is set only on
        /// success.
        /// </summary>
        public delegate void DownloadCallback(eUFResult result, UFInfo ufinfo);

        public class UFInfo
        {
            /// <summary>
            /// Filled from JSON names matched without regard to case (see ParseCloudList).
            /// </summary>
            public string UID { get; set; } = string.Empty;
            public string Target { get; set; } = string.Empty;
            public string Version { get; set; } = string.Empty;
            public string Flavour { get; set; } = string.Empty;
            public string Filename { get; set; } = string.Empty;

            /// <summary>
            /// Where the file is (or is to be) on this PC; empty until downloaded.
            /// </summary>
            [JsonIgnore]
            public string LocalPath { get; set; } = string.Empty;

            /// <summary>
            /// A list entry needs its id to build the download address and a file name to save and
            /// show.
            /// </summary>
            public bool IsValid()
            {
                return !string.IsNullOrWhiteSpace(UID) && !string.IsNullOrWhiteSpace(Filename);
            }

            public override bool Equals(object obj)
            {
                // Equal when id and version match; Target, Flavour, Filename and LocalPath don't
                // count, so a refreshed list entry equals an older object for the same file.
                return obj is UFInfo other && string.Equals(UID, other.UID) && string.Equals(Version, other.Version);
            }

            public override int GetHashCode()
            {
                // Built from the same two fields as Equals, so equal entries hash alike; null
                // fields count as empty.
                return (UID ?? string.Empty).GetHashCode() ^ (Version ?? string.Empty).GetHashCode();
            }

            /// <summary>
            /// The text of the import list; the empty placeholder shows "---".
            /// </summary>
            public override string ToString()
            {
                if (!IsValid())
                {
                    return "---";
                }
                // Example: Filename "a.smup", Version "1.2.3", Flavour "std" with a local copy
                // gives "a.smup  [1.2.3, std]  *"; File.Exists is false for an empty LocalPath, so
                // no star shows before a download.
                return Filename + "  [" + Version + (string.IsNullOrEmpty(Flavour) ? "" : ", " + Flavour) + "]" + (File.Exists(LocalPath) ? "  *" : "");
            }
        }

        private static readonly object m_historyLock = new object();
        /// <summary>
        /// Shared by all instances; replaced as a whole by LoadDownloadHistory and edited by
        /// AddToHistory, always under m_historyLock.
        /// </summary>
        private static List<UFInfo> m_history = new List<UFInfo>();

        /// <summary>
        /// 64 KiB per read, which also sets how often download progress is reported.
        /// </summary>
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// Set to stop a running download; its partial file is deleted.
        /// </summary>
        public bool Abort { get; set; }

        public void GetCloudList(string api, string region, CloudListCallback callback)
        {
            // The blocking .Result calls below run inside this task, so the caller's thread is
            // never held.
            Task.Run(() =>
            {
                List<UFInfo> list = new List<UFInfo>();
                eUFResult result = eUFResult.UF_SUCCESS;
                try
                {
                    // BaseUrl also stores the base address that DownloadFile will use.
                    string url = BaseUrl(region, api) + "/updatefiles?level=" + Utils.GetCurrentRuntimeDataLevel().GetValue();
                    Utils.LogV("Cloud list request: " + url);
                    using (HttpClient client = new HttpClient())
                    {
                        HttpResponseMessage response = client.GetAsync(url).Result;
                        string json = response.Content.ReadAsStringAsync().Result;
                        if (!response.IsSuccessStatusCode)
                        {
                            Utils.LogN("Cloud list failed: HTTP " + (int)response.StatusCode);
                            // An HTTP error status counts as bad content, unlike a network
                            // failure, which ends as UF_EXCEPTION.
                            result = eUFResult.UF_INVALID_CONTENT;
                        }
                        else
                        {
                            list = ParseCloudList(json);
                            Utils.LogN("Cloud list: " + list.Count + " update files");
                        }
                    }
                }
                catch (JsonException e)
                {
                    Utils.LogException(e);
                    result = eUFResult.UF_INVALID_CONTENT;
                }
                catch (Exception e)
                {
                    Utils.LogException(e);
                    result = eUFResult.UF_EXCEPTION;
                }

                // Reached on every path, with an empty list when anything failed.
                callback?.Invoke(result, list);
            });
        }

        /// <summary>
        /// Entries without UID or file name are dropped; an entry downloaded before gets the path of
        /// its copy when that file still exists.
        /// </summary>
        internal static List<UFInfo> ParseCloudList(string json)
        {
            JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // A JSON "null" body gives an empty list instead of an exception; null items and those
            // failing IsValid are dropped.
            List<UFInfo> list = (JsonSerializer.Deserialize<List<UFInfo>>(json, options) ?? new List<UFInfo>()).Where(x => x != null && x.IsValid()).ToList();
            lock (m_historyLock)
            {
                foreach (UFInfo info in list)
                {
                    // Matched by UID only; the history path is taken only while its file still
                    // exists, otherwise LocalPath stays empty.
                    UFInfo known = m_history.FirstOrDefault(h => h.UID == info.UID);
                    if (known != null && File.Exists(known.LocalPath))
                    {
                        info.LocalPath = known.LocalPath;
                    }
                }
            }
            return list;
        }

        public void DownloadFile(UFInfo ufinfo, string localPath, PhaseProgressNotifier progress, DownloadCallback callback)
        {
            // The cloud address is the one of the last list request.
            string baseUrl = m_lastBaseUrl;
            // The address was read before this task starts, so a list request made meanwhile can't
            // change where this download comes from.
            Task.Run(() =>
            {
                eUFResult result = eUFResult.UF_SUCCESS;
                // Data is written under a separate name so localPath only ever holds a complete
                // download.
                string partial = localPath + ".part";
                try
                {
                    // An invalid request still reaches the callback, with UF_INVALID_PATHNAME.
                    if (string.IsNullOrWhiteSpace(localPath) || ufinfo == null || !ufinfo.IsValid())
                    {
                        result = eUFResult.UF_INVALID_PATHNAME;
                    }
                    else
                    {
                        // GetFullPath comes first so a bare file name resolves to the working
                        // folder instead of an empty directory name.
                        string folder = Path.GetDirectoryName(Path.GetFullPath(localPath));
                        Directory.CreateDirectory(folder);

                        // The UID is escaped so characters such as '/' or '?' stay inside one path
                        // segment.
                        string url = baseUrl + "/updatefiles/" + Uri.EscapeDataString(ufinfo.UID);
                        Utils.LogV("Update file download: " + url + " -> " + localPath);
                        using (HttpClient client = new HttpClient())
                        using (HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).Result)
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                Utils.LogN("Update file download failed: HTTP " + (int)response.StatusCode);
                                result = eUFResult.UF_INVALID_CONTENT;
                            }
                            else
                            {
                                // -1 when the server sends no Content-Length; progress then stays
                                // at 0 until the final 100.
                                long total = response.Content.Headers.ContentLength ?? -1;
                                using (Stream src = response.Content.ReadAsStreamAsync().Result)
                                using (FileStream dst = File.Create(partial))
                                {
                                    byte[] buffer = new byte[BufferSize];
                                    long done = 0;
                                    int n;
                                    progress?.SetPhaseProgress(0);
                                    // Abort is checked before each read, so a stop takes effect
                                    // within one buffer; the loop ends when Read returns 0 at the
                                    // end of the stream.
                                    while (!Abort && (n = src.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        dst.Write(buffer, 0, n);
                                        done += n;
                                        if (total > 0)
                                        {
                                            // Example: 65,536 of 1,000,000 bytes gives 6.55.
                                            progress?.SetPhaseProgress(100.0 * done / total);
                                        }
                                    }
                                }

                                // The partial file is closed by now and removed in the finally
                                // block; an abort is reported as UF_EXCEPTION.
                                if (Abort)
                                {
                                    Utils.LogN("Update file download aborted");
                                    result = eUFResult.UF_EXCEPTION;
                                }
                                else
                                {
                                    // File.Move fails when the target exists, so an older copy is
                                    // deleted first.
                                    if (File.Exists(localPath))
                                    {
                                        File.Delete(localPath);
                                    }
                                    File.Move(partial, localPath);
                                    progress?.SetPhaseProgress(100);
                                    // The caller's object now points at the file, so its ToString
                                    // shows the star.
                                    ufinfo.LocalPath = localPath;
                                    // Recorded so the next list request points this entry at the
                                    // downloaded copy.
                                    AddToHistory(ufinfo);
                                    Utils.LogN("Update file downloaded: " + localPath);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Utils.LogException(e);
                    result = eUFResult.UF_EXCEPTION;
                }
                finally
                {
                    // After a successful move the partial file no longer exists; otherwise it is
                    // removed here, and errors in this cleanup are ignored so the result stays as
                    // set.
                    try
                    {
                        if (File.Exists(partial))
                        {
                            File.Delete(partial);
                        }
                    }
                    catch { }
                }

                // Reached on every path, including errors and aborts.
                callback?.Invoke(result, ufinfo);
            });
        }

        /// <summary>
        /// Written by every BaseUrl call and read by DownloadFile; empty until the first list
        /// request.
        /// </summary>
        private static string m_lastBaseUrl = string.Empty;

        /// <summary>
        /// The cloud hosts of each runtime level, by region (0 Europe, 1 China), as BrinoRex sets them.
        /// </summary>
        private static string[] CloudHosts(eRuntimeDataLevel level)
        {
            // Each array is indexed by the region number from BaseUrl; levels other than DEBUG and
            // QAC take the last pair.
            switch (level)
            {
                case eRuntimeDataLevel.DEBUG:
                    return new string[] { "api-dev.intercomhub.example", "api-dev.intercomhub-cn.example" };
                case eRuntimeDataLevel.QAC:
                    return new string[] { "api-preprod.intercomhub.example", "api-preprod.intercomhub-cn.example" };
                default:
                    return new string[] { "www.intercomhub.example", "intercomhub-cn.example" };
            }
        }

        /// <summary>
        /// An unknown region takes region 0. The shared setting "belbedexCloud" (host[:port], the cloud
        /// host IITLauncher stores from its update manifest) replaces the hosts.
        /// </summary>
        private static string BaseUrl(string region, string api)
        {
            // A non-empty setting is used as it is, for every region and runtime level.
            string host = SharedGlobal.SettingsManager.GetAppSetting<string>("belbedexCloud");
            if (host == "")
            {
                string[] hosts = CloudHosts(Utils.GetCurrentRuntimeDataLevel());
                int index;
                // Example: region "1" picks the second host; "5", "-1" or "x" fall back to the
                // first.
                host = hosts[int.TryParse(region, out index) && index >= 0 && index < hosts.Length ? index : 0];
            }
            // Stored so a following download uses the same cloud as the list it came from.
            m_lastBaseUrl = "https://" + host + "/tool/" + api;
            return m_lastBaseUrl;
        }

        #region Download history
        internal static void AddToHistory(UFInfo ufinfo)
        {
            lock (m_historyLock)
            {
                // At most one record per UID: a new download of the same file replaces the old
                // record.
                m_history.RemoveAll(h => h.UID == ufinfo.UID);
                // A copy, so later changes to the caller's object don't alter the history.
                m_history.Add(new UFInfo
                {
                    UID = ufinfo.UID,
                    Target = ufinfo.Target,
                    Version = ufinfo.Version,
                    Flavour = ufinfo.Flavour,
                    Filename = ufinfo.Filename,
                    LocalPath = ufinfo.LocalPath
                });
            }
        }

        /// <summary>
        /// A missing or unreadable file leaves an empty history; entries whose file is gone are dropped.
        /// </summary>
        public static void LoadDownloadHistory(string file)
        {
            List<UFInfo> loaded = new List<UFInfo>();
            try
            {
                if (File.Exists(file))
                {
                    using (FileStream fs = File.OpenRead(file))
                    {
                        // XmlSerializer ignores JsonIgnore, so LocalPath is saved and loaded with
                        // each entry; records whose file was deleted meanwhile are filtered out.
                        loaded = ((List<UFInfo>)new XmlSerializer(typeof(List<UFInfo>)).Deserialize(fs))
                            .Where(h => File.Exists(h.LocalPath))
                            .ToList();
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }

            lock (m_historyLock)
            {
                // Replaced only after the whole read, so a failed load gives an empty history
                // rather than a partial one.
                m_history = loaded;
            }
            Utils.LogV("Download history: " + loaded.Count + " files");
        }

        public static void SaveDownloadHistory(string file)
        {
            try
            {
                // The lock is held while writing so no finished download changes the list during
                // serialization.
                lock (m_historyLock)
                {
                    // File.Create truncates an existing file, so it holds only the current
                    // history.
                    using (FileStream fs = File.Create(file))
                    {
                        new XmlSerializer(typeof(List<UFInfo>)).Serialize(fs, m_history);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e);
            }
        }

        #endregion
    }
}
