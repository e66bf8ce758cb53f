using System.Linq;
using System.Windows;

namespace DorroVan.Fup
{
    /// <summary>
    /// The details window of the update file (FupInfoWindow): one at a time, listing FupDetails.
    /// The open window is looked up among the application's windows (no field of a WPF type, so the
    /// engine class itself loads without WPF).
    /// </summary>
    public partial class FWCheckManager
    {
        public void ShowFupInfo(Window owner)
        {
            FupInfoWindow window = Application.Current.Windows.OfType<FupInfoWindow>().FirstOrDefault();
            if (window == null)
            {
                window = new FupInfoWindow();
                window.Owner = owner;
                // A new import while the window is open refreshes its list.
                ImportResultEventHandler refresh = (success, message) => window.fupListView.ItemsSource = FupDetails;
                ImportResultEvent += refresh;
                window.Closed += (s, e) => ImportResultEvent -= refresh;
            }

            window.fupListView.ItemsSource = FupDetails;
            window.Show();
            window.Activate();
        }

        public void CloseFupInfo()
        {
            foreach (FupInfoWindow window in Application.Current.Windows.OfType<FupInfoWindow>().ToList())
            {
                window.Close();
            }
        }
    }
}
