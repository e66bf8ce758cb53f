using System.Windows;

namespace DorroVan
{
    /// <summary>
    /// Small window with the running command (update manager state, progress, cycle) that the main
    /// window shows while its Commands pane is collapsed. It binds to its owner.
    /// </summary>
    public partial class CmdInfoWindow : Window
    {
        public CmdInfoWindow()
        {
            InitializeComponent();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            DataContext = Owner;
        }
    }
}
