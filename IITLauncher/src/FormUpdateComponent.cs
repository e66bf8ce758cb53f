using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;
using USharpShared;

namespace IITLauncher
{
    /// <summary>
    /// Downloads the installer-tools zip of a version family and unpacks it into its folder,
    /// replacing the files there. OK when done, Cancel when the download or the unpacking failed.
    /// </summary>
    public class FormUpdateComponent : Form
    {
        private Label labelStatus;
        private ProgressBar progressBar;
        private string mZipUrl;
        private string mDestFolder;
        private string mZipFile;

        public FormUpdateComponent(string title, string family, string zipUrl, string destFolder)
        {
            mZipUrl = zipUrl;
            mDestFolder = destFolder;
            InitializeComponent();
            Text = title;
            labelStatus.Text = T.getText("STR_DOWNLOADING", new string[] { family });
            DialogResult = DialogResult.Cancel;
        }

        private void FormUpdateComponent_Shown(object sender, EventArgs e)
        {
            mZipFile = Path.GetTempFileName();
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (s, a) => progressBar.Value = a.ProgressPercentage;
            client.DownloadFileCompleted += client_DownloadFileCompleted;
            client.DownloadFileAsync(new Uri(mZipUrl), mZipFile);
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                    throw e.Error;
                Directory.CreateDirectory(mDestFolder);
                using (ZipArchive zip = ZipFile.OpenRead(mZipFile))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string target = Path.Combine(mDestFolder, entry.FullName);
                        if (entry.Name == "")
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entry.ExtractToFile(target, true);
                    }
                }
                Logger.log("Component from " + mZipUrl + " unpacked into " + mDestFolder);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                Logger.log("Component update failed: " + ex.Message);
                MessageBox.Show(this, ex.Message, T.getText("STR_PROBLEM_DETECTED"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Cancel;
            }
            finally
            {
                File.Delete(mZipFile);
            }
            Close();
        }

        private void InitializeComponent()
        {
            labelStatus = new Label();
            progressBar = new ProgressBar();
            labelStatus.Location = new Point(12, 12);
            labelStatus.Size = new Size(400, 24);
            progressBar.Location = new Point(12, 44);
            progressBar.Size = new Size(400, 24);
            ClientSize = new Size(424, 84);
            Controls.Add(labelStatus);
            Controls.Add(progressBar);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Shown += FormUpdateComponent_Shown;
        }
    }
}
