/*
 * Decides which discovered devices are taken into configuration, key import and security setup. It
 * matches a device descriptor's model string and numeric device type against static lists. The
 * lists are built once, lazily, on the first check, and are then shared by all later calls. The
 * key-import check switches between two rule sets depending on whether a server was detected, and
 * the security check adds a firmware-version exception for one model. Alongside the checks, the
 * class exposes a single static instance slot and a settings object that derived classes can
 * supply.
 */
using System;
using FensaRa.Uptk;
using UPTK_Extension;
using FensaRa;
using System.Collections.Generic;

namespace IITShared
{
    /// <summary>
    /// Holds static allow-lists that decide which devices qualify for configuration, key import and
    /// security setup. Every public check calls loadWhiteLists first, so the lists are never read
    /// before they are filled.
    /// Built in IITShared (003), shared by the launcher and BrinoRex, whose ConfigurationManager
    /// derives from it and sets the one instance when it reads the site configuration.
    /// </summary>
    public class ConfigurationManagerLite
    {
        /// <summary>
        /// Stays null until a derived class assigns it; instance() returns it as is, so callers
        /// should test isInstanciated() before using the result.
        /// </summary>
        protected static ConfigurationManagerLite mInstance = null;
        /// <summary>
        /// Starts as a default settings object, so getSystemSettingsFromConfiguration returns a
        /// non-null value even when a derived class never replaces or overrides it.
        /// </summary>
        protected systemSettings mSystemSettings = new systemSettings();

        public static ConfigurationManagerLite instance()
        {
            return mInstance;
        }

        public static bool isInstanciated()
        {
            return mInstance != null;
        }

        /// <summary>
        /// The PC network settings stored in the site configuration.
        /// </summary>
        public virtual systemSettings getSystemSettingsFromConfiguration()
        {
            return mSystemSettings;
        }

        /// <summary>
        /// Model strings accepted for configuration. Together with the type list below, a device
        /// qualifies when either its model or its type is present.
        /// </summary>
        static List<string> _WhiteListModelsConfiguration = null;
        /// <summary>
        /// loadWhiteLists adds no entries to this list, so configuration matches depend on the
        /// model string alone.
        /// </summary>
        static List<Int32> _WhiteListTypesConfiguration = null;

        /// <summary>
        /// The security lists are filled separately and differ from the configuration lists in a
        /// few entries, so a model can qualify for one check and not the other.
        /// </summary>
        static List<string> _WhiteListModelsSecurity = null;
        static List<Int32> _WhiteListTypesSecurity = null;

        /// <summary>
        /// Device types accepted for key import when a server has been detected; in that case model
        /// strings are not consulted at all.
        /// </summary>
        static List<Int32> _WhiteListTypesImportKeys= null;

        static private void loadWhiteLists()
        {
            // The configuration-model list doubles as the loaded flag. All five lists are created
            // together inside this block, so a non-null value means every list exists.
            if(_WhiteListModelsConfiguration==null)
            {
                _WhiteListModelsConfiguration = new List<string>();
                _WhiteListTypesConfiguration = new List<Int32>();

                _WhiteListModelsSecurity = new List<string>();
                _WhiteListTypesSecurity = new List<Int32>();

                _WhiteListTypesImportKeys = new List<Int32>();
                _WhiteListTypesImportKeys.Add(23);

                // Entries are matched with List.Contains, an exact, case-sensitive string
                // comparison, so a model such as 1717.41_A64 must appear with its suffix to match.
                _WhiteListModelsConfiguration.Add("1060.16");
                _WhiteListModelsConfiguration.Add("1060.18");
                _WhiteListModelsConfiguration.Add("1060.12");
                _WhiteListModelsConfiguration.Add("1060.13");
                _WhiteListModelsConfiguration.Add("1060.17");
                _WhiteListModelsConfiguration.Add("1060.23");
                _WhiteListModelsConfiguration.Add("1060.43");
                _WhiteListModelsConfiguration.Add("1060.48");
                _WhiteListModelsConfiguration.Add("1060.18");
                _WhiteListModelsConfiguration.Add("1060.71");
                _WhiteListModelsConfiguration.Add("1060.74");
                _WhiteListModelsConfiguration.Add("1060.75");
                _WhiteListModelsConfiguration.Add("1060.41");
                _WhiteListModelsConfiguration.Add("1060.37");
                _WhiteListModelsConfiguration.Add("1717.21");
                _WhiteListModelsConfiguration.Add("1717.21U");
                _WhiteListModelsConfiguration.Add("1717.22");
                _WhiteListModelsConfiguration.Add("1717.23");
                _WhiteListModelsConfiguration.Add("1717.41");
                _WhiteListModelsConfiguration.Add("1717.31");
                _WhiteListModelsConfiguration.Add("1717.41_A64");
                _WhiteListModelsConfiguration.Add("1717.31_A64");
                _WhiteListModelsConfiguration.Add("1741.1");
                _WhiteListModelsConfiguration.Add("1761.6");
                _WhiteListModelsConfiguration.Add("1139.3");
                _WhiteListModelsConfiguration.Add("1160.3");
                _WhiteListModelsConfiguration.Add("1060.85");
                _WhiteListModelsConfiguration.Add("1060.21");
                _WhiteListModelsConfiguration.Add("1060.22");
                _WhiteListModelsConfiguration.Add("1060.82");
                _WhiteListModelsConfiguration.Add("1060.86");
                _WhiteListModelsConfiguration.Add("1060.45");
                _WhiteListModelsConfiguration.Add("1060.84");
                _WhiteListModelsConfiguration.Add("1083.59");
                _WhiteListModelsConfiguration.Add("1060.1");
                _WhiteListModelsConfiguration.Add("1761.31");
                _WhiteListModelsConfiguration.Add("1761.41");
                _WhiteListModelsConfiguration.Add("1761.33U");
                _WhiteListModelsConfiguration.Add("1761.31U");
                _WhiteListModelsConfiguration.Add("1761.15");
                _WhiteListModelsConfiguration.Add("1761.16");
                _WhiteListModelsConfiguration.Add("1761.15U");
                _WhiteListModelsConfiguration.Add("1761.16U");
                _WhiteListModelsConfiguration.Add("1060.34");
                _WhiteListModelsConfiguration.Add("1375.801");

                ///SECURITY---------------
                _WhiteListModelsSecurity.Add("1060.16");
                _WhiteListModelsSecurity.Add("1060.18");
                _WhiteListModelsSecurity.Add("1060.12");
                _WhiteListModelsSecurity.Add("1060.13");
                _WhiteListModelsSecurity.Add("1060.17");
                _WhiteListModelsSecurity.Add("1060.23");
                _WhiteListModelsSecurity.Add("1060.43");
                _WhiteListModelsSecurity.Add("1060.48");
                _WhiteListModelsSecurity.Add("1060.18");
                _WhiteListModelsSecurity.Add("1060.71");
                _WhiteListModelsSecurity.Add("1060.74");
                _WhiteListModelsSecurity.Add("1060.75");
                _WhiteListModelsSecurity.Add("1060.41");
                _WhiteListModelsSecurity.Add("1060.37");
                _WhiteListModelsSecurity.Add("1717.21");
                _WhiteListModelsSecurity.Add("1717.21U");
                _WhiteListModelsSecurity.Add("1717.22");
                _WhiteListModelsSecurity.Add("1717.23");
                _WhiteListModelsSecurity.Add("1717.41");
                _WhiteListModelsSecurity.Add("1717.31");
                _WhiteListModelsSecurity.Add("1717.41_A64");
                _WhiteListModelsSecurity.Add("1717.31_A64");
                _WhiteListModelsSecurity.Add("1741.1");
                _WhiteListModelsSecurity.Add("1761.6");
                _WhiteListModelsSecurity.Add("1139.3");
                _WhiteListModelsSecurity.Add("1160.3");
                _WhiteListModelsSecurity.Add("1060.85");
                _WhiteListModelsSecurity.Add("1060.21");
                _WhiteListModelsSecurity.Add("1060.22");
                _WhiteListModelsSecurity.Add("1060.86");
                _WhiteListModelsSecurity.Add("1060.45");
                _WhiteListModelsSecurity.Add("1083.59");
                _WhiteListModelsSecurity.Add("1060.1");
                _WhiteListModelsSecurity.Add("1375.1");
                _WhiteListModelsSecurity.Add("1060.84");
                _WhiteListModelsSecurity.Add("1761.31");
                _WhiteListModelsSecurity.Add("1761.41");
                _WhiteListModelsSecurity.Add("1761.33U");
                _WhiteListModelsSecurity.Add("1761.31U");
                _WhiteListModelsSecurity.Add("1761.15");
                _WhiteListModelsSecurity.Add("1761.16");
                _WhiteListModelsSecurity.Add("1761.15U");
                _WhiteListModelsSecurity.Add("1761.16U");

                // Security also accepts these two device types outright, whatever the model
                // string.
                _WhiteListTypesSecurity.Add(24);
                _WhiteListTypesSecurity.Add(25);

                _WhiteListModelsSecurity.Add("1060.34");
                _WhiteListModelsSecurity.Add("1375.801");
            }
        }

        /// <summary>
        /// With no server detected, a device qualifies through the configuration model or type
        /// lists but is still rejected if its type is either concentrator type. With a server
        /// detected, only the import-key type list decides, so a device whose model is listed for
        /// configuration but whose type is not 23 returns false.
        /// </summary>
        static public bool isConsideredForImportingKeysAndConfiguration(UPTK_Extension_Wrapper.descriptor dd,bool isServerDetected)
        {
            loadWhiteLists();
            bool ret = true;
            if(!isServerDetected)
            {
                ret = _WhiteListModelsConfiguration.Contains(dd.model) || _WhiteListTypesConfiguration.Contains((int)dd.dev_type);
                // The concentrator exclusion is ANDed onto the list match, so it wins even when
                // the model is listed.
                ret = ret && dd.dev_type != UPTK_Extension_Wrapper.McastDevType.DEVTYPE_CONCENTRATOR4 && dd.dev_type != UPTK_Extension_Wrapper.McastDevType.DEVTYPE_CONCENTRATOR16;
            }
            else
                ret = _WhiteListTypesImportKeys.Contains((int)dd.dev_type);

            return ret;
        }

        /// <summary>
        /// Applies the same model-or-type test as the no-server branch of the key-import check, but
        /// without the concentrator exclusion.
        /// </summary>
        static public bool isConsideredForConfiguration(UPTK_Extension_Wrapper.descriptor dd)
        {
            loadWhiteLists();
            return _WhiteListModelsConfiguration.Contains(dd.model) || _WhiteListTypesConfiguration.Contains((int)dd.dev_type);
        }

        static public bool isConsideredForSecurity(UPTK_Extension_Wrapper.descriptor dd)
        {
            loadWhiteLists();
            bool ret=  _WhiteListModelsSecurity.Contains(dd.model) || _WhiteListTypesSecurity.Contains((int)dd.dev_type);

            //Exceptions
            if (ret)
                if(dd.model== "1060.84")//Il caso che non vuole mandare la TEST SET KEY per creare la utilità
                {
                    // Runs only when the device already matched. The version test is a substring
                    // search, so a version text such as Vers.02.09.0449 or anything containing
                    // Vers.03 turns an accepted 1060.84 device into false; other versions of that
                    // model stay accepted.
                    if (dd.version.Contains("Vers.02") || dd.version.Contains("Vers.03"))
                        ret = false;
                }

            return ret;
        }


    }
}
