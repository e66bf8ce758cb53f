/*
 * Two WPF value converters for one-way string bindings: one maps blank versus non-blank input to
 * one of two configured values, and the other tests the input length against an integer passed as
 * the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelroVia.Converters
{
    public class EmptyStringConverter : IValueConverter
    {
        public string EmptyValue { get; set; }
        public string NotEmptyValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input, null included, yields DependencyProperty.UnsetValue.
            if (value is string input)
            {
                // Null or whitespace-only input selects EmptyValue. The chosen text is then tried
                // as a bool, then case-insensitively as a Visibility name: "true" returns a bool,
                // "collapsed" returns Visibility.Collapsed, and anything else returns the string
                // itself.
                string result = string.IsNullOrWhiteSpace(input) ? EmptyValue : NotEmptyValue;

                bool boolResult;
                if (bool.TryParse(result, out boolResult))
                    return boolResult;

                Visibility visibilityResult;
                if (Enum.TryParse(result, true, out visibilityResult))
                    return visibilityResult;

                return result;
            }
            else
                return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns true if the length of the incoming string is greater than or equal to the given argument.
    /// For an empty string returns true only if the argument is zero.
    /// </summary>
    public class StringLenMatchingBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int length = 0;
                // A non-integer parameter gives false. A parameter or value that is not a string
                // throws on the cast, and the catch below turns that into false.
                if (!int.TryParse((string)parameter, out length))
                    return false;

                string sIncoming = (string)value;
                if (string.IsNullOrWhiteSpace(sIncoming))
                {
                    return length == 0;
                }

                return sIncoming.Length >= length;
            }
            catch { }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
