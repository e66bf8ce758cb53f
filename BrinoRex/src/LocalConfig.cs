/*
 * Keeps a small local settings object: log file name, a log recording flag, a loading wait time,
 * and two lists of device type numbers that checks can test against. The constructor fixes the
 * target path, Load fills in the built-in defaults (nothing is read from disk here), and Save
 * writes the current state as indented XML to that path. The check methods and the list properties
 * work on the same two lists, so anything added through the properties is also tested by the
 * checks and written by Save. Callers should call Load before using the lists, because the lists
 * start empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Models;
using USharpShared.Controls.Manager.SourceControl.Model;

namespace BrinoRex
{
    public class LocalConfig
    {
        private string _LogFileName = string.Empty;
        private bool _LogRecording = false;
        /// <summary>
        /// The value is 90 until Load runs, and Load then sets it to 60.
        /// </summary>
        private int _LoadingWaitTime = 90;
        private List<int> _BlackListTypesConfiguration = new List<int>();
        private List<int> _BlackListTypesSecurity = new List<int>();

        const string tagRoot = "LocalConfig";

        const string tagLogConfig = "LogConfig";
        const string tagLogFilename = "LogFilename";
        const string tagLogRecording = "LogRecording";

        const string tagGeneric = "Generic";
        const string tagLodaingWaitTime = "LoadingWaitTime";

        const string tagDevicesListTypeBlackList = "DevicesListTypeBlackList";
        const string tagIncompatibleApplications = "IncompatibleApplications";

        const string tagBlackListConfiguration = "BlackListConfiguration";
        const string tagBlackListSecurity = "BlackListSecurity";
        const string tagBlackListList = "BlackListList";
        const string tagType = "type";

        /// <summary>
        /// Full path of the XML file, made once in the constructor and used only by Save.
        /// </summary>
        string configFileName;

        /// <summary>
        /// from a filename setup everything
        /// </summary>
        /// <param name="filename"></param>
        public LocalConfig(string filename)
        {

            // Calling GetFolderConfig here means that just building the object creates the
            // settings folder on disk. The name is appended after a backslash without further
            // checks, so passing "local.xml" gives the folder path followed by "\local.xml".
            configFileName = GetFolderConfig() + "\\" + filename;
        }

        /// <summary>
        /// get the local configuration folder
        /// </summary>
        /// <returns></returns>
        public string GetFolderConfig()
        {
            // The path is fixed: it depends on neither the user nor the install location.
            string folder = "C:\\Belbedex\\AppData\\\\BrinoRex";

            // The folder is created on the first call, so later file writes in it do not fail for
            // a missing directory. CreateDirectory throws if the path cannot be made, and that
            // exception reaches the caller.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return folder;
        }

        /// <summary>
        /// Set the default local configuration
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // Load only resets the three scalars. The two lists are appended to and never cleared,
            // so a second call adds every type again. Contains still gives the same answers, but
            // Save then writes each type twice.
            _LogFileName = string.Empty;
            _LogRecording = false;
            _LoadingWaitTime = 60;

            // Each entry is the integer value of a DeviceType member, so checks must be passed
            // that same cast value.
            _BlackListTypesConfiguration.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_PLANT); // installer innestato ripetutamente
            _BlackListTypesConfiguration.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_ALERTS_BUTTON); // installer innestato ripetutamente            
            _BlackListTypesConfiguration.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_CONTROLLER);
            _BlackListTypesConfiguration.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_TO_DEFINE);
            _BlackListTypesConfiguration.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_LIGHT_SENSOR); // installer innestato ripetutamente
            _BlackListTypesConfiguration.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_NORVIDOR_SERVER); // installer innestato ripetutamente
                                                                                                                 
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_PLANT); // installer innestato ripetutamente
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_RELAY_ADV); // serv_gpt_apt_restore_from_file.so not found
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_DISCOVERY_TOOL);
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_ALERTS_BUTTON); // installer innestato ripetutamente
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_CONTROLLER);
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_TO_DEFINE);
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_LIGHT_SENSOR); // installer innestato ripetutamente
            _BlackListTypesSecurity.Add((int)Models.ModelApplication.DeviceType.DEVICE_TYPE_NORVIDOR_SERVER);

            return true;
        }

        /// <summary>
        /// get the version of the installer
        /// </summary>
        /// <returns></returns>
        public static string getIITVersion()
        {
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            StringBuilder s = new StringBuilder(100);
            string release = String.Format("{0}.{1}.{2}", version.FileMajorPart, version.FileMinorPart, version.FileBuildPart);

            return release;
        }

        /// <summary>
        /// Save the local cofiguration
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            bool ret = false;
            //configurazione locale

            try
            {
                // The tree is built fully in memory and only written at the end, so a failure
                // while building leaves any existing file untouched.
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode xmlDecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDoc.AppendChild(xmlDecl);

                // root node
                XmlNode xmlLocal = xmlDoc.CreateElement(tagRoot);
                xmlDoc.AppendChild(xmlLocal);

                // Log Configuration
                XmlNode xmlLocalLogConfig = xmlDoc.CreateElement(tagLogConfig);
                xmlLocal.AppendChild(xmlLocalLogConfig);

                XmlNode xmlLocalLogFilename = xmlDoc.CreateElement(tagLogFilename);
                xmlLocalLogFilename.AppendChild(xmlDoc.CreateTextNode(_LogFileName));
                xmlLocalLogConfig.AppendChild(xmlLocalLogFilename);

                XmlNode xmlLocalLogRecording = xmlDoc.CreateElement(tagLogRecording);
                // Written as the literal text "true" or "false".
                if (_LogRecording)
                    xmlLocalLogRecording.AppendChild(xmlDoc.CreateTextNode("true"));
                else
                    xmlLocalLogRecording.AppendChild(xmlDoc.CreateTextNode("false"));
                xmlLocalLogConfig.AppendChild(xmlLocalLogRecording);

                XmlNode xmlGeneric = xmlDoc.CreateElement(tagGeneric);
                if (xmlGeneric != null)
                {
                    XmlNode xmlWaitTime = xmlDoc.CreateElement(tagLodaingWaitTime);
                    xmlWaitTime.InnerText = _LoadingWaitTime.ToString();
                    xmlGeneric.AppendChild(xmlWaitTime);
                }
                xmlLocal.AppendChild(xmlGeneric);


                XmlNode xmlBlackListConfiguration;
                xmlBlackListConfiguration = xmlDoc.CreateElement(tagBlackListConfiguration);
                // Each blacklisted type becomes its own "type" child holding the number as text,
                // in list order. An empty list gives an empty BlackListConfiguration element.
                foreach (int i in _BlackListTypesConfiguration)
                {
                    XmlNode xmlBlackListType = xmlDoc.CreateElement(tagType);
                    xmlBlackListType.InnerText = i.ToString();
                    xmlBlackListConfiguration.AppendChild(xmlBlackListType);
                }
                xmlLocal.AppendChild(xmlBlackListConfiguration);

                XmlNode xmlBlackListSecurity;
                xmlBlackListSecurity = xmlDoc.CreateElement(tagBlackListSecurity);
                foreach (int i in _BlackListTypesSecurity)
                {
                    XmlNode xmlBlackListType = xmlDoc.CreateElement(tagType);
                    xmlBlackListType.InnerText = i.ToString();
                    xmlBlackListSecurity.AppendChild(xmlBlackListType);
                }
                xmlLocal.AppendChild(xmlBlackListSecurity);

                // Passing a null encoding makes XmlTextWriter write UTF-8, which matches the
                // declaration added above. An existing file at configFileName is overwritten.
                using (XmlTextWriter writer = new XmlTextWriter(configFileName, null))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 4;

                    xmlDoc.Save(writer);
                }
                // Reached only if every step, including the file write, finished without throwing.
                ret = true;
            }
            catch
            {

            }

            return ret;
        }

        public bool checkIfDeviceIsInBlackListConfiguration(int dev_type)
        {
            // A linear search of the list, so the result is true for any type added by Load or
            // through BlackListTypesConfiguration.
            return _BlackListTypesConfiguration.Contains(dev_type);
        }

        public bool checkIfDeviceIsInBlackListSecurity(int dev_type)
        {
            return _BlackListTypesSecurity.Contains(dev_type);
        }

        public string LogFileName
        {
            get
            {
                return _LogFileName;
            }
            set
            {
                _LogFileName = value;
            }
        }

        public bool LogRecording
        {
            get
            {
                return _LogRecording;
            }
            set
            {
                _LogRecording = value;
            }
        }

        public int LoadingWaitTime
        {
            get
            {
                return _LoadingWaitTime;
            }
            set
            {
                _LoadingWaitTime = value;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy: changes made by callers affect both the check methods
        /// and the next Save.
        /// </summary>
        public List<int> BlackListTypesConfiguration
        {
            get
            {
                return _BlackListTypesConfiguration;
            }
        }

        public List<int> BlackListTypesSecurity
        {
            get
            {
                return _BlackListTypesSecurity;
            }
        }
    }
}
