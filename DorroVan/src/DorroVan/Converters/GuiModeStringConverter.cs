using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVan.Converters
{
    /// <summary>
    /// MainWindow.eGuiMode to its localized short name (string keys "GuiMode_&lt;mode&gt;"). The
    /// callers pass a null target type and culture, so both are ignored.
    /// </summary>
    public class GuiModeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MainWindow.eGuiMode mode = (MainWindow.eGuiMode)value;
            return Application.Current?.Resources["GuiMode_" + mode.ToString()] as string ?? mode.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
