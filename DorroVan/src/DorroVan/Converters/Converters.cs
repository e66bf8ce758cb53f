/*
 * WPF value converters that turn device, updater and logger state values into display text,
 * brushes, booleans and enum names for bindings. Each converter stands alone. Most read localized
 * strings or colors from Application.Current.Resources, so they need the running application's
 * resource dictionary. Failures are mostly swallowed inside try blocks and replaced by a fixed
 * fallback such as an empty string, black, false or UNKNOWN. ConvertBack returns a fixed value,
 * except in DeviceTypeConverter and BoolLoggerVerboseConverter, which map back to their enums.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DorroVan.Fup;
using SelroVia;
using static UPTK_Extension.UPTK_Extension_Wrapper;

/*
 * Note: 
 * In some cases, it is possible to continue using converters from older versions of devices that are not defined and appear as unknown devices. 
 * A value of “28” was chosen because, since the values from “9” to “27” are of the “WIFI modules” type, they were intended to be reserved for this type of device.
 *  But since we are outside the limit for suffix “WIFI modules”, it has been decided to manage them as an “Unknown device”
 * This check will be made since the detection of the device is done through its MAC address.
 */

namespace DorroVan.Converters
{
    /// <summary>
    /// Converter of <c>VersionCheck</c> values onto descriptions used to
    /// show user feedback on the version matching checks performed at startup.
    /// </summary>
    public class VersionCheckStringConverter : IValueConverter
    {
        /// <summary>
        /// These four strings are returned exactly as set on the converter instance, and they stay
        /// null unless assigned.
        /// </summary>
        public string VCheck_DefaultData { get; set; }
        public string VCheck_MatchData   { get; set; }
        public string VCheck_MismatchData { get; set; }
        public string VCheck_ObsoleteData { get; set; }

        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no try block here, so a value that is not a boxed eVersionMatch makes this
            // cast throw. Any member other than the three listed falls to VCheck_DefaultData.
            switch ((DeviceDescriptor.eVersionMatch)value)
            {
                case DeviceDescriptor.eVersionMatch.OBSOLETE:
                    return VCheck_ObsoleteData;

                case DeviceDescriptor.eVersionMatch.MISMATCH:
                    return VCheck_MismatchData;

                case DeviceDescriptor.eVersionMatch.MATCH:
                    return VCheck_MatchData;

                default:
                    return VCheck_DefaultData;
            }
        }

        /// <summary>
        /// Returns null whatever the input, so this converter only works in one direction.
        /// </summary>
        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Maps a McastDevType value to its member name and a name back to the value, with UNKNOWN as
    /// the fallback in both directions.
    /// </summary>
    public class DeviceTypeConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The unboxing cast throws when value is null or boxed as a different type, and
                // the catch then yields the name of UNKNOWN.
                return Enum.GetName (typeof (UPTK_Extension.UPTK_Extension_Wrapper.McastDevType), (McastDevType)value);
            }
            catch (Exception)
            {
                // If this suffix is used to manage the next "unknown device" type, this value should be updated to '(McastDevType)MAX + 1'.
                return Enum.GetName (typeof (UPTK_Extension.UPTK_Extension_Wrapper.McastDevType),(McastDevType)McastDevType.UNKNOWN);
            }
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Enum.Parse here is case-sensitive and accepts member names or numeric strings. A
                // null, empty or unmatched string lands in the catch and gives UNKNOWN.
                return Enum.Parse (typeof(UPTK_Extension.UPTK_Extension_Wrapper.McastDevType), (String)value);
            }
            catch (Exception)
            {
                return (UPTK_Extension.UPTK_Extension_Wrapper.McastDevType)McastDevType.UNKNOWN;
            }
        }
    }

    /// <summary>
    /// Paints firmware update substates: UPDATING and R_UPDATING use ColorUpdate and every other
    /// substate uses ColorDefault. Convert always returns a new SolidColorBrush.
    /// </summary>
    public class DevSubstateColorConverter : IValueConverter
    {
        public String ColorDefault { get; set; }
        public String ColorUpdate { get; set; }

        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color result = Colors.Black;
            try
            {
                FWUpdateSubstate substate = (FWUpdateSubstate)value;

                String color = (FWUpdateSubstate.UPDATING == substate) || (FWUpdateSubstate.R_UPDATING == substate)
                    ? ColorUpdate
                    : ColorDefault;

                // The chosen string is first tried as a resource key. Only when no resource has
                // that key is it parsed as a color literal, so "#FF00FF00" works as well as a key
                // name.
                object appColourObject = Application.Current.Resources[color];
                if (appColourObject == null)
                {
                    appColourObject = ColorConverter.ConvertFromString(color);
                }

                // A resource that is not a Color, an unparseable string or a value that is not a
                // substate throws here or above, which leaves result black.
                result = (Color)appColourObject;
            }
            catch
            {
            }
            return new SolidColorBrush(result);
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return FWUpdateSubstate.IDLE;
        }
    }

    /// <summary>
    /// DEBUG verbosity maps to true and every other level to false. Going back, true gives DEBUG,
    /// while false or a non-bool gives VERBOSED, so other levels are lost in a round trip.
    /// </summary>
    public class BoolLoggerVerboseConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                Log.eVerbosity vType = (Log.eVerbosity)value;
                if (vType == Log.eVerbosity.DEBUG) return true;
            }
            catch
            {
            }
            return false;
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if ((bool)value) return Log.eVerbosity.DEBUG;
            }
            catch
            {
            }
            return Log.eVerbosity.VERBOSED;
        }
    }

    public class ModelItemConverter : IValueConverter
    {
        /// <summary>
        /// Blank input shows as "?", the NO_FILTER marker shows as the localized No_Model_Filter
        /// text, and any other model name passes through unchanged.
        /// </summary>
        private string ConvertModel (string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "?";

            // The resource is read before the NO_FILTER test, so it must exist for every non-blank
            // value. If it is missing, ToString throws and Convert returns an empty string.
            string noModelFilter = Application.Current.Resources["No_Model_Filter"].ToString();

            if (value.Equals(Configuration.Filter.NO_FILTER))
                return noModelFilter;

            return value;
        }

        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is string singleValue)
                    return ConvertModel(singleValue);

                // A List<string> is converted item by item into a new list, so ["", "A1"] becomes
                // ["?", "A1"]. Values of any other type are returned unchanged.
                if (value is System.Collections.Generic.List<string> multiValues)
                {
                    var convertedModels = new System.Collections.Generic.List<string>();
                    foreach (var model in multiValues)
                    {
                        convertedModels.Add(ConvertModel(model));
                    }
                    return convertedModels;
                }
                return value;

            }
            catch
            {
            }
            return string.Empty;
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }

    /// <summary>
    /// Maps FWUpdateState values to localized status text. The monitor, download and smart-update
    /// states all share FUPState_UPDATING.
    /// </summary>
    public class UpgradeStateStringConverter : IValueConverter
    {
        public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                FWUpdateState state = (FWUpdateState)value;

                // Every current FWUpdateState member has a case. A new member, an undefined number
                // or a missing resource ends in an empty string.
                switch (state)
                {
                    case FWUpdateState.IDLE:
                        return Application.Current.Resources["FUPState_READY"].ToString();

                    case FWUpdateState.WARNING:
                        return Application.Current.Resources["FUPState_ERROR"].ToString();

                    case FWUpdateState.SRV_MONITOR:
                    case FWUpdateState.SAFE_DOWNLOAD:
                    case FWUpdateState.SMART_UPDATE:
                        return Application.Current.Resources["FUPState_UPDATING"].ToString();

                    case FWUpdateState.APPLY_FLEX_OPT:
                        return Application.Current.Resources["FUPState_FLEXOPT"].ToString();

                    case FWUpdateState.CLEAR_WARNING:
                        return Application.Current.Resources["FUPState_CLEARING"].ToString();
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
        {
            return false;
        }
    }
}
