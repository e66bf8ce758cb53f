/*
 * A WPF dialog that lets the user choose an update file, either from a list of cloud entries or
 * from local disk, and returns the choice through LocalFile and CloudFile once DialogResult is
 * set. The constructor fills the list box, or disables the list and the import button when the
 * list is empty. Import uses a cloud entry's local copy when it exists; otherwise it asks to
 * download it and lets the user pick where to save it. CloudFile is set only on that download
 * path. Browse accepts a local file whose extension is in ValidExtensions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static SelroVia.UFDownloader;

namespace DorroVan
{
    /// <summary>
    /// Logica di interazione per UFImportWnd.xaml
    /// </summary>
    public partial class UFImportWnd : Window
    {
        public UFImportWnd(List<UFInfo> cloudList)
        {
            InitializeComponent();

            // Reset both results so that closing the dialog without a choice leaves LocalFile
            // empty and CloudFile null.
            LocalFile = "";
            CloudFile = null;

            if (cloudList.Count > 0)
            {
                CloudListBox.ItemsSource = cloudList;
                CloudListBox.SelectedItem = cloudList.ElementAtOrDefault(0);
                CloudListBox.Focus();
            }
            else
            {
                // One default UFInfo is shown as a placeholder so the list is not blank, and the
                // list is disabled so it cannot be imported.
                UFInfo nullUfInfo = new();
                List<UFInfo> nullCloudList = new();

                nullCloudList.Add(nullUfInfo);

                CloudListBox.ItemsSource =  nullCloudList;
                CloudListBox.IsEnabled = false;
                bntImportMup.IsEnabled = false;
            }

        }

        public string? ValidExtensions { get; set; }

        public string? LocalFile { get; private set; }

        public UFInfo? CloudFile { get; private set; }

        private void OnButtonImport(object sender, RoutedEventArgs e)
        {
            if (CloudListBox.SelectedItem is UFInfo file)
            {
                if (file.IsValid())
                {
                    // If the local copy already exists, CloudFile stays null and only LocalFile is
                    // returned.
                    if (System.IO.File.Exists(file.LocalPath))
                    {
                        LocalFile = file.LocalPath;
                        DialogResult = true;
                    }
                    else
                    {
                        CustomMessageBox custMsgBox = new(this, true);
                        var result= custMsgBox.ShowConfirmMupDownload();
                        if (result == MessageBoxResult.Yes)
                        {
                            var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                            {
                                Title = Application.Current.Resources["SaveMupDialog_Title"].ToString(),
                                FileName = file.Filename,
                            };
                            string extension = System.IO.Path.GetExtension(file.Filename);
                            // The save dialog is limited to the entry's own extension; for
                            // example, "fw.bin" gives the filter "Update file|*.bin".
                            saveFileDialog.Filter = "Update file|*" + extension;
                            if (saveFileDialog.ShowDialog() == true)
                            {
                                CloudFile = file;
                                LocalFile = saveFileDialog.FileName;
                                DialogResult = true;
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Invalid file");
                }
            }
            else
            {
                MessageBox.Show("Please select a file from the list");
            }
        }

        private void OnButtonBrowseLocal(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = Application.Current.Resources["OpenMupDialog_Title"].ToString(),
                Filter = Application.Current.Resources["UpdateFile"].ToString() + "|" + ValidExtensions,
                Multiselect = false,
            };

            if (openFileDialog.ShowDialog() == true)
            {
                var ext = System.IO.Path.GetExtension(openFileDialog.FileName.ToLower());
                // ValidExtensions must be non-null here. The check is a substring match on the
                // lowercased extension; for example, "X.BIN" gives ".bin", which matches
                // "*.bin;*.hex". A file that does not match sets LocalFile to null, but
                // DialogResult is still true.
                LocalFile = ValidExtensions.Contains(ext) ? openFileDialog.FileName : null;
                DialogResult = true;
            }
        }

        private void OnButtonCancel(object sender, RoutedEventArgs e)
        {
            // Closes the dialog as cancelled, and LocalFile and CloudFile keep their values.
            DialogResult = false;
        }
    }
}
