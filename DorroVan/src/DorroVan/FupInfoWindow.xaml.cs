/*
 * Shows the import state held by the FWCheckManager singleton, which is also the window's data
 * context. The constructor subscribes to its progress and result events, and OnWindowClosing
 * removes both handlers. OnWindowInitialized takes the normal bar brush from the XAML, builds the
 * error brush and replays the manager's current state. Choosing a list entry shows that entry's
 * details.
 */
using DorroVan.FileTransfer;
using DorroVan.Fup;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVan
{
    [SuppressMessage("Maintainability", "CA1812:Rimuovere classi interne non utilizzate", Justification = "<In sospeso>")]
    public partial class FupInfoWindow : Window
    {
        /// <summary>
        /// Restored whenever progress is below 100 or an import succeeds.
        /// </summary>
        Brush m_normalBrush;
        /// <summary>
        /// Built from the myErrorColor resource and used when an import fails.
        /// </summary>
        Brush m_errorBrush;
        public FupInfoWindow()
        {
            this.DataContext = FWCheckManager.Instance;
            // The singleton keeps these handlers until OnWindowClosing removes them, so it stops
            // calling into a closed window.
            FWCheckManager.Instance.ImportProgressEvent += new FWCheckManager.ImportProgressEventHandler(OnFupValidatorProgress);
            FWCheckManager.Instance.ImportResultEvent += new FWCheckManager.ImportResultEventHandler(OnFupValidatorResult);
            InitializeComponent();
        }

        private void OnFupValidatorProgress(double progress)
        {
            // At 100 only the bar value changes, and the status set by the result handler is kept.
            if (progress < 100.0)
            {
                //progress bar and text visible
                m_StatusTextbox.Text = (string)Application.Current.Resources["VK_SubState3"];
                this.m_FupTextDetail.Text = FWCheckManager.Instance.LastError;
                this.m_LoadingProgressBar.Foreground = m_normalBrush;
                
            }
            this.m_LoadingProgressBar.Value = progress;
        }

        private void OnFupValidatorResult(bool success, string message)
        {
            fupListView.SelectedIndex = 0;

            if (success == true)
            {
                this.m_StatusTextbox.Text = (string)Application.Current.Resources["FupStatus_Loaded"];
                this.m_LoadingProgressBar.Foreground=m_normalBrush;
            }
            else
            {
                this.m_StatusTextbox.Text = (string)Application.Current.Resources["FupStatus_LoadFailed"];
                this.m_LoadingProgressBar.Foreground = m_errorBrush;

                // A detail text already shown, such as the manager's last error, is kept. The
                // event message only fills an empty box.
                if (String.IsNullOrWhiteSpace(this.m_FupTextDetail.Text))
                {
                    this.m_FupTextDetail.Text = message;
                }
            }
        }

        private void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (listView != null)
            {
                FtpInformation content = listView.SelectedItem as FtpInformation;
                // No selection, or an item that is not an FtpInformation, clears the detail text.
                m_FupTextDetail.Text = content != null ? content.FupDetails : string.Empty;
            }
        }

        private void OnWindowInitialized(object sender, EventArgs e)
        {
            this.fupListView.SelectedIndex = 0;
            m_normalBrush = m_LoadingProgressBar.Foreground;
            m_errorBrush = new SolidColorBrush((Color)Application.Current.Resources["myErrorColor"]);

            // Replays the current state for a window opened after an import: the result first,
            // then progress 100, so the bar is full and the status text stays.
            OnFupValidatorResult(FWCheckManager.Instance.MupReady, FWCheckManager.Instance.LastError);
            OnFupValidatorProgress(100.0);
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in the constructor.
            FWCheckManager.Instance.ImportProgressEvent -= new FWCheckManager.ImportProgressEventHandler(OnFupValidatorProgress);
            FWCheckManager.Instance.ImportResultEvent -= new FWCheckManager.ImportResultEventHandler(OnFupValidatorResult);
        }
    }
}
