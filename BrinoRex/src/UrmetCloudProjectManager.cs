using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FendaTia.BelbedexHttp;
using Newtonsoft.Json.Linq;
using BrinoRex.Projects;
using USharpShared;
using ZalneTro;

namespace BrinoRex
{
    /// <summary>
    /// The installer's projects stored on the cloud: their names are the JSON array in the blob
    /// "BrinoRex-Sites"; each project is the blob "BrinoRex-Site-&lt;name&gt;" (Project).
    /// </summary>
    public static class UrmetCloudProjectManager
    {
        /// <summary>
        /// Names of the cloud projects, as read by the last LoadUrmetCloudProjectListWorker.
        /// </summary>
        public static List<string> CloudProjects = new List<string>();

        /// <summary>
        /// WaitWindow worker run after the cloud login: reads the cloud project list. e.Result is a
        /// message for the user, or null when there is nothing to tell.
        /// </summary>
        public static void LoadUrmetCloudProjectListWorker(object sender, WaitWindowEventArgs e)
        {
            e.Result = null;
            try
            {
                JArray list = BelbedexCloudBlob.getBlobAsJsonArrayAsync(BelbedexCloudBlob.IIT_PROJECT_LIST_KEY).GetAwaiter().GetResult();
                CloudProjects = list == null ? new List<string>() : list.Select(t => (string)t).ToList();
                // A cloud project that is not on this PC yet gets its folder; Project.Create fetches it.
                foreach (string name in CloudProjects)
                    Directory.CreateDirectory(Path.Combine(Project.ProjectsRoot, name));
                Logger.log("Cloud projects: " + CloudProjects.Count);
            }
            catch (Exception ex)
            {
                Logger.log("Cloud project list not read: " + ex.Message);
                e.Result = T.getText("STR_ERROR_CLOUD_PROJECT_LIST");
            }
        }

        public static bool isCloudProject(string name)
        {
            return CloudProjects.Contains(name);
        }

        /// <summary>
        /// Adds name to the cloud project list if it is not there yet.
        /// </summary>
        public static void addProjectToCloudList(string name)
        {
            if (CloudProjects.Contains(name))
                return;
            CloudProjects.Add(name);
            WaitWindow.Show((s, e) => BelbedexCloudBlob.sendBlobAsync(BelbedexCloudBlob.IIT_PROJECT_LIST_KEY, new JArray(CloudProjects).ToString()).GetAwaiter().GetResult(), T.getText("STR_CONNECTING"), true);
        }
    }
}
