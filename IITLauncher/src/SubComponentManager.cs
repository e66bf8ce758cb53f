/*
 * Builds a sorted list of supported IIT version families and checks, updates and reports on each
 * family's executable on disk. The list is built once, when HandleComponents runs. It starts from
 * the release families IPerFWInfoManager returns for the configured runLevel and adds fixed
 * entries and the current family. Instance stays null until HandleComponents is called, and each
 * call replaces it with a new list. isComponentUpdated compares the executable's file version with
 * the official release zip's text. updateComponent passes that zip's URL and the executable's
 * folder to an update dialog.
 */
using IITShared;
using IITShared.IPerFWInfo;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using USharpShared;
using System.Windows.Forms;

namespace IITLauncher
{
    class SubComponentManager
    {
        /// <summary>
        /// Set only by HandleComponents, so callers of Instance must run that first.
        /// </summary>
        private static SubComponentManager mInstance;
        private string[] mVersions;
        private bool mCurrentIITVersionAddedManually = false;

        public static SubComponentManager Instance {  get { return mInstance; } } 

        public static void HandleComponents()
        {
            mInstance = new SubComponentManager();
        }
        
        private SubComponentManager()
        {
            List<string> versionList = new List<string>();

            string level = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel");
            Release[] releases = IPerFWInfoManager.Instance.getAllNorviDorReleaseFamilies(level).ToArray();

            foreach (Release release in releases)
            {
                versionList.Add(release.Family);
            }

            // transform 2.2.0 in 2.2.0-23
            for (int i = 0; i < versionList.Count();i++)
            {
                // Only the first "2.2.0" is renamed because of the break; for example,
                // ["2.1.0","2.2.0"] becomes ["2.1.0","2.2.0-23"].
                if (versionList[i] == "2.2.0")
                {
                    versionList[i] = "2.2.0-23";
                    break;
                }
            }

            // Added on every build, even if the release list already holds "2.2.0-32", so
            // duplicates can appear.
            versionList.Add("2.2.0-32");

            if (!versionList.Contains(NorviDorFirmwareUtils.CURRENT_IIT_FAMILY))
            {
                versionList.Add(NorviDorFirmwareUtils.CURRENT_IIT_FAMILY);
                mCurrentIITVersionAddedManually = true;
            }

            // Default string sort, not numeric, so "2.10.0" comes before "2.2.0" because '1' sorts
            // before '2'.
            versionList.Sort();

            mVersions = versionList.ToArray();
        }

        // if the current version was not included in the one retrieved by IPerFwInfo, then it was added by the UAP
        // (eg in 2.3 we had the update for the previous version, but 2.3 was not in the version list of IPerFwInfo)
        public bool isCurrentVersionAddedManually()
        {
            return mCurrentIITVersionAddedManually;
        }

        public bool isComponentAvailable(string versionFamily)
        {
            return File.Exists(NorviDorUtils.getIITExePath(versionFamily));
        }
        
        public bool isComponentUpdated(string versionFamily)
        {
            bool res = false;
            // The current family counts as updated without any disk or manifest check.
            if(versionFamily == NorviDorFirmwareUtils.CURRENT_IIT_FAMILY)
            {
              return true;
            }

            if (isComponentAvailable(versionFamily))
            {
                string runLevel = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel");
                IITZip zipManifest = IPerFWInfoManager.Instance.getOfficialIITReleaseForFamily(versionFamily, runLevel);

                // With no release, or an empty or null Url, the result stays false.
                if (zipManifest != null 
                    && zipManifest.Url != null && zipManifest.Url.Length > 0)
                {
                    // we use the zip manifest as an hint, 
                    // at least we know that if the version on disk is >= the one in the manifest 
                    // it must be updated
                    string text = zipManifest.Text; 
                    // The manifest text must contain '-' followed by an integer, and the file
                    // version needs at least four dot-separated parts, or parsing throws.
                    string[] version = text.Split('-');
                    int sharedVersion = int.Parse(version[1]);
                    string componentVersion = getCurrentComponentVersion(versionFamily);
                    
                    
                    int componentDiskVersion = int.Parse(componentVersion.Split('.')[3]);

                    if (componentDiskVersion == sharedVersion)
                    {
                        res = true;
                    }
                }
            }

            return res;
        }
        
        private string getCurrentComponentVersion(string versionFamily)
        {
            // Returned when the executable is missing; the only caller checks existence first.
            string versionText = "0.0.0-0";
            string exePath = NorviDorUtils.getIITExePath(versionFamily);

            if (File.Exists(exePath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exePath);
                versionText = versionInfo.FileVersion;
            }

            return versionText;
        }

        public string[] getSupportedVersions()
        {
            return mVersions;
        }

        /// <summary>
        /// Returns true only when the dialog closes with OK; without a usable release URL no dialog
        /// is shown and false is returned.
        /// </summary>
        public bool updateComponent(string versionFamily)
        {
            bool res = false;
            string level = SharedGlobal.SettingsManager.GetAppSetting<string>("runLevel");
            string path = Path.GetDirectoryName(NorviDorUtils.getIITExePath(versionFamily));
            IITZip releaseZip = IPerFWInfoManager.Instance.getOfficialIITReleaseForFamily(versionFamily, level);

            if (releaseZip != null 
                && releaseZip.Url != null && releaseZip.Url.Length > 0)
            {
                FormUpdateComponent dlg = new FormUpdateComponent("NorviDor Installer Tools", versionFamily, releaseZip.Url, path);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    res = true;
                }
            }
            return res;
        }
    }
}
