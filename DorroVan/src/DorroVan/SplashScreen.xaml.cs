using System.Windows;

namespace DorroVan
{
    /// <summary>
    /// Window shown by App while the start-up checks run; App closes it when they end.
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
