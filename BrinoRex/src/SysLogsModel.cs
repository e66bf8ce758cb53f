/*
 * Turns system log records from the SYSTEM_LOG_STANDARD_INTERFACE component into displayable rows
 * and filters them. SysLogsModel sends download, source and query commands as IPSStandardMessage
 * requests and waits for the replies on a PubSubSubscriber_StdInt. That subscriber's notifications
 * also carry results and the download-complete signal. loadResults turns the returned XML into
 * logDataRow objects, which read the static LogEventTypes and _alarms tables filled by the
 * SysLogsModel constructor, so a model must exist before any row is built. getFilteredQueryResults
 * applies a queryFilter to the loaded rows, and every state change passes through changeState,
 * which raises ChangedStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using UPTK_Extension;
using UtilityClass;
using FensaRa.Uptk;
using FensaRa;
using USharpShared;
using BrinoRex.Projects;
using IPSStandardMessage = UPTK_Extension.UPTK_Extension_Wrapper.IPSStandardMessage;

namespace BrinoRex
{
    /// <summary>
    /// Owns the link to the log interface, the rows of the last load and the MAC list and date
    /// range derived from them, and exposes its progress through State and ChangedStatus. Dispose
    /// releases only the subscriber that checkAndSetSubscription creates.
    /// </summary>
    public class SysLogsModel : IDisposable
    {
        /// <summary>
        /// One end of a log event: MAC, topological code, numeric device type and name. logDataRow
        /// fills these from XML attributes, while the string constructor parses a semicolon record
        /// whose field order matches the SRCDEST_* constants.
        /// </summary>
        public class logAgent
        {
            public string mac = "";
            public string topologic = "";
            /// <summary>
            /// deviceType codes are the keys of UPTKDevices and the cases of
            /// getLocalizedDeviceType.
            /// </summary>
            public int deviceType = 0;
            public string name = "";

            /// <summary>
            /// Sets device type 28, the code UPTKDevices names "Unknown". With 28,
            /// getLocalizedDeviceType returns an empty string for an agent that was never filled
            /// in. With the initializer's 0 it would return the STR_DEVTYPE_VDP text instead.
            /// </summary>
            public logAgent()
            {
                mac = topologic = name = "";
                deviceType = 28;
            }

            /// <summary>
            /// Parses "mac;name;topologic;deviceType". The record needs at least four fields or the
            /// index into splitted throws, and int.Parse throws if field 3 is not an integer. Any
            /// extra fields are ignored.
            /// </summary>
            public logAgent(string rawData)
            {
                string[] splitted = rawData.Split(new char[] { ';' });
                this.deviceType = int.Parse(splitted[3]);
                this.mac = splitted[0];
                // The MAC is kept only if it is exactly 12 hex digits once the colons are removed,
                // and the stored value keeps its colons. Example: "00:1A:2b:3C:4d:5E" reduces to
                // "001A2b3C4d5E", matches, and is stored as given. "00:1A:2b" fails and mac
                // becomes empty, which loadResults then leaves out of its MAC list.
                Regex reg = new Regex(@"^[a-fA-F0-9]{12}$");
                if (!reg.IsMatch(this.mac.Replace(":", "")))
                {
                    this.mac = "";
                }
                this.name = splitted[1];
                this.topologic = splitted[2];
            }

            /// <summary>
            /// Maps deviceType to the T.getText value for its STR_DEVTYPE_* key. Codes without a
            /// case, such as 4, 9, 20, 27 and the default 28, return an empty string, although
            /// UPTKDevices has names for all of them.
            /// </summary>
            public string getLocalizedDeviceType()
            {
                switch (deviceType)
                {
                    case 0:
                        return T.getText("STR_DEVTYPE_VDP");
                    case 1:
                        return T.getText("STR_DEVTYPE_CM");
                    case 2:
                        return T.getText("STR_DEVTYPE_SWITCHBOARD");
                    case 10:
                        return T.getText("STR_DEVTYPE_SPECIAL_DECODER");
                    case 11:
                        return T.getText("STR_DEVTYPE_LIFT_INTERFACE");
                    case 12:
                        return T.getText("STR_DEVTYPE_LIFT_INTERFACE_CONTROLLER");
                    case 14:
                        return T.getText("STR_DEVTYPE_CALL_FORWARDER");
                    case 15:
                        return T.getText("STR_DEVTYPE_PACM");
                    case 16:
                        return T.getText("STR_DEVTYPE_ADP");
                    case 17:
                        return T.getText("STR_DEVTYPE_KEYREADER");
                    case 19:
                        return T.getText("STR_DEVTYPE_PEIP");
                    case 21:
                        return T.getText("STR_DEVTYPE_CLOCK");
                    case 22:
                        return T.getText("STR_DEVTYPE_GATEWAY");
                    case 23:
                        return T.getText("STR_DEVTYPE_SERVER");
                    case 24:
                        return T.getText("STR_DEVTYPE_IPERTALK");
                    case 25:
                        return T.getText("STR_DEVTYPE_IPASSAN");
                    case 26:
                        return T.getText("STR_DEVTYPE_MCS");
                }
                return "";
            }
        }

        /// <summary>
        /// One parsed LogRecord: both agents, the time as DateTime and as text, the event code and
        /// its table name, two event-specific parameters, a raw one-line dump and a readable
        /// description. All fields are computed once in the constructor. getAlarmType and
        /// getUserFromParams re-parse param1 or param2 on every call.
        /// </summary>
        public class logDataRow
        {
            public logAgent source = null;
            public logAgent destination = null;

            /// <summary>
            /// eventDate is eventDateTime.ToString(), so its format follows the current culture.
            /// The time filter compares eventDateTime, not this text.
            /// </summary>
            public string eventDate = "";
            public DateTime eventDateTime = DateTime.Now;
            public int eventType = 0;
            public string strEventType = "";
            /// <summary>
            /// param1 and param2 carry event-specific text, and each switch case below parses its
            /// own layout from them.
            /// </summary>
            public string param1 = "";
            public string param2 = "";

            public string description = "";
            /// <summary>
            /// raw is the fallback used as the description for event codes or parameter values the
            /// switch does not recognise.
            /// </summary>
            public string raw = "";

            /// <summary>
            /// Every attribute read here must be present on the node: the XmlAttributeCollection
            /// indexer returns null for a missing name, and reading InnerText on it throws.
            /// eventType must also be a key of the static LogEventTypes, which the SysLogsModel
            /// constructor fills, or the lookup throws KeyNotFoundException.
            /// </summary>
            public logDataRow(XmlNode logEntry)
            {
                // The timestamp is parsed as whole seconds into an Int32, so a value outside the
                // Int32 range makes Convert.ToInt32 throw OverflowException.
                int timestamp = Convert.ToInt32(logEntry.Attributes["timestamp"].InnerText);
                eventDateTime = Utils.ConvertEpochToLocalTime(timestamp);
                eventDate = eventDateTime.ToString();
                eventType = Convert.ToInt32(logEntry.Attributes["eventType"].InnerText);
                strEventType = LogEventTypes[eventType].DisplayName;
                param1 = logEntry.Attributes["par1"].InnerText;
                param2 = logEntry.Attributes["par2"].InnerText;

                // Both agents start from the parameterless logAgent and have every field
                // overwritten from attributes. The MAC check of the string constructor is
                // therefore not applied here, and any text is taken as the MAC.
                source = new logAgent();
                source.mac = logEntry.Attributes["sourceMac"].InnerText;
                source.deviceType = Convert.ToInt32(logEntry.Attributes["sourceDeviceType"].InnerText);
                source.topologic = logEntry.Attributes["sourceTopologicalCode"].InnerText;
                source.name = logEntry.Attributes["sourceName"].InnerText;

                destination = new logAgent();
                destination.mac = logEntry.Attributes["destinationMac"].InnerText;
                destination.deviceType = Convert.ToInt32(logEntry.Attributes["destinationDeviceType"].InnerText);
                destination.topologic = logEntry.Attributes["destinationTopologicalCode"].InnerText;
                destination.name = logEntry.Attributes["destinationName"].InnerText;

                // The layout is "<event name> [<code>] <date>, source:mac;type;topo;name,
                // destination:mac;type;topo;name, param1, param2". Inside the agent parts the
                // device type comes second, unlike the order logAgent(string) reads.
                raw = strEventType + " [" + eventType.ToString() + "] " + eventDate + ", source:" + source.mac + ";" + source.deviceType.ToString() + ";" + source.topologic + ";" + source.name + ", destination:" + destination.mac + ";" + destination.deviceType.ToString() + ";" + destination.topologic + ";" + destination.name + ", " + param1 + ", " + param2;
                // Chooses the description by event code. Codes without a case here (6, 8 to 12, 15
                // and 30) fall to default and show raw. Code 0 never gets this far, because
                // LogEventTypes has no entry for it.
                switch (eventType)
                {
                    case (int)eEventTypes.LOG_CALL_REQUEST:
                        string requestDstName = destination.name;
                        // The two group destinations arrive as fixed English names and are
                        // replaced by the STR_COMPETENCE_SWITCHBOARDS or STR_ALL_SWITCHBOARDS
                        // text. Any other name passes through unchanged.
                        if (requestDstName == "competence switchboards")
                            requestDstName = T.getText("STR_COMPETENCE_SWITCHBOARDS");
                        else if (requestDstName == "all switchboards")
                            requestDstName = T.getText("STR_ALL_SWITCHBOARDS");
                        string[] requestParams = new[] { source.name, requestDstName };
                        description = T.getText("STR_DESCRIPTION_CALL_REQUEST", requestParams);
                        break;
                    case (int)eEventTypes.LOG_CALL_END:
                        string endCallDstName = destination.name;
                        if (endCallDstName == "competence switchboards")
                            endCallDstName = T.getText("STR_COMPETENCE_SWITCHBOARDS");
                        else if (endCallDstName == "all switchboards")
                            endCallDstName = T.getText("STR_ALL_SWITCHBOARDS");
                        string[] endCallParams = new[] { source.name, endCallDstName };
                        description = T.getText("STR_DESCRIPTION_CALL_END", endCallParams);
                        break;
                    case (int)eEventTypes.LOG_CALL_ANSWER:
                        // The parameter order is destination first, then source, which is the
                        // reverse of the call request and call end cases.
                        string[] answerParams = new[] { destination.name, source.name };
                        description = T.getText("STR_DESCRIPTION_CALL_ANSWER", answerParams);
                        break;
                    case (int)eEventTypes.LOG_CALL_FORWARDING:
                        // Both prefixes are removed wherever they occur in param1, leaving the
                        // forward target. Example: "Forward URI:sip:201" becomes "201".
                        String newDestination = param1.Replace("Forward URI:", "");
                        newDestination = newDestination.Replace("sip:", "");
                        string[] callForwardingParams = new[] { destination.name, source.name, newDestination };
                        description = T.getText("STR_DESCRIPTION_CALL_FORWARDING", callForwardingParams);
                        break;

                    case (int)eEventTypes.LOG_CALL_REFERED:
                        string[] callRefered = new[] { source.name, destination.name };
                        description = T.getText("STR_DESCRIPTION_CALL_REFERED", callRefered);
                        break;
                    case (int)eEventTypes.LOG_ALARM:
                        // Every value getAlarmType returns is a key of _alarms, because unknown
                        // alarm words map to UNKNOWN_ALARM, so this lookup finds an entry. param1
                        // still needs at least two characters for the strip inside getAlarmType.
                        int alType = getAlarmType();
                        string[] alParams = new[] { _alarms[alType].DisplayName, source.name };
                        description = T.getText("STR_ALARM") + " " + T.getText("STR_DESCRIPTION_ALARM", alParams);
                        break;
                    case (int)eEventTypes.LOG_ALARM_ASK_RESET:
                        int alAskResetType = getAlarmType();
                        // The ask-reset, ask-to-handle, reset and displayed cases pass destination
                        // before source. The alarm and local-reset cases pass only the source
                        // name.
                        string[] alAskParams = new[] { _alarms[alAskResetType].DisplayName, destination.name, source.name};
                        description = T.getText("STR_ALARM") + " " + T.getText("STR_DESCRIPTION_ALARM_ASK_RESET", alAskParams);
                        break;
                    case (int)eEventTypes.LOG_ALARM_ASK_TO_HANDLE:
                        int alAskHandledType = getAlarmType();
                        string[] alAskHandledParams = new[] { _alarms[alAskHandledType].DisplayName, destination.name, source.name};
                        description = T.getText("STR_ALARM") + " " + T.getText("STR_DESCRIPTION_ALARM_ASK_TO_HANDLE", alAskHandledParams);
                        break;
                    case (int)eEventTypes.LOG_ALARM_RESET:
                        int alResetType = getAlarmType();
                        string[] alResetParams = new[] { _alarms[alResetType].DisplayName, destination.name, source.name};
                        description = T.getText("STR_ALARM") + " " +  T.getText("STR_DESCRIPTION_ALARM_RESET", alResetParams);
                        break;
                    case (int)eEventTypes.LOG_ALARM_LOCAL_RESET:
                        int alLocalResetType = getAlarmType();
                        string[] alLocalResetParams = new[] { _alarms[alLocalResetType].DisplayName, source.name};
                        description = T.getText("STR_ALARM") + " " + T.getText("STR_DESCRIPTION_ALARM_LOCAL_RESET", alLocalResetParams);
                        break;
                    case (int)eEventTypes.LOG_ALARM_HANDLED:
                        // The switchboard name is the third comma field of param2 after its first
                        // and last characters are dropped. Example: "[fire,zone,Desk A]" becomes
                        // "fire,zone,Desk A" and yields "Desk A". Fewer than three fields make the
                        // index throw.
                        string swbName = param2.Substring(1,param2.Length -2).Split(new char[] { ',' })[2];
                        int alHandledType = getAlarmType();
                        string[] alHandledParams = new[] { _alarms[alHandledType].DisplayName, source.name, swbName};
                        description = T.getText("STR_ALARM") + " " + T.getText("STR_DESCRIPTION_ALARM_HANDLED", alHandledParams);
                        break;
                    case (int)eEventTypes.LOG_ALARM_DISPLAYED:
                        int alDisplayedType = getAlarmType();
                        string[] alDisplayedParams = new[] { _alarms[alDisplayedType].DisplayName, destination.name, source.name};
                        description =  T.getText("STR_ALARM") + " " + T.getText("STR_DESCRIPTION_ALARM_DISPLAYED", alDisplayedParams);
                        break;
                    case (int)eEventTypes.LOG_CONFIG_CHANGED:
                        // param1 is a count of seconds since the Unix epoch in UTC, shown both as
                        // the number and as local time. Example: "3600" is one hour after the
                        // epoch in UTC, which ToLocalTime then shifts into the machine's zone. A
                        // non-numeric param1 makes Int64.Parse throw.
                        Int64 configVersion = Int64.Parse(param1);
                        System.DateTime convertedTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                        convertedTime = convertedTime.AddSeconds(configVersion).ToLocalTime();
                        string[] configParams = new[] { source.mac, param1, convertedTime.ToString() };
                        description = T.getText("STR_DESCRIPTION_CONFIG_CHANGED", configParams);
                        break;

                    case (int)eEventTypes.LOG_DOOR_GATE_OPENING:
                        {
                            // param1 is split on ';': field 0 is "door" or "gate", field 3 is the
                            // called name with field 2 appended after a space when non-empty, and
                            // field 4 is a visitor pass. Example: "gate;x;Main;Hall;VP9" gives
                            // devName "gate", calledName "Hall Main" and visitorPass "VP9", so the
                            // gate-with-pass text is used.
                            String devName = param1;
                            String calledName = source.name;
                            String visitorPass = "";

                            String[] vect = param1.Split(new char[] { ';' });
                            // Split always returns at least one element, so devName becomes field
                            // 0. When param1 contains no ';', that is the whole of param1.
                            if (vect.Length > 0)
                                devName = vect[0];

                            if (vect.Length > 3)
                            {
                                calledName = vect[3];
                                if (vect[2].Length > 0)
                                    calledName = calledName + " " + vect[2];
                            }

                            if (vect.Length > 4)
                                visitorPass = vect[4];

                            // When neither param1 nor the source supplies a name, the called party
                            // is shown as the STR_HALL_BUTTON text.
                            if (calledName.Length == 0)
                            {
                                calledName = T.getText("STR_HALL_BUTTON");
                            }

                            // A non-empty field 4 selects the with-pass templates, which take
                            // three values instead of two. In both branches only "door" and "gate"
                            // produce a text, and any other device word shows raw.
                            if (visitorPass.Length > 0)
                            {
                                string[] dWithVP = new[] { destination.name, calledName, visitorPass };
                                if (devName == "door")
                                {
                                    description = T.getText("STR_DESCRIPTION_DOOR_OPENED_WITH_VISITOR_PASS", dWithVP);
                                }
                                else if (devName == "gate")
                                {
                                    description = T.getText("STR_DESCRIPTION_GATE_OPENED_WITH_VISITOR_PASS", dWithVP);
                                }
                                else
                                    description = raw;
                            }
                            else
                            {
                                string[] dNoVP = new[] { destination.name, calledName };
                                if (devName == "door")
                                {
                                    description = T.getText("STR_DESCRIPTION_DOOR_OPENED", dNoVP);
                                }
                                else if (devName == "gate")
                                {
                                    description = T.getText("STR_DESCRIPTION_GATE_OPENED", dNoVP);
                                }
                                else
                                    description = raw;
                            }
                        }
                        break;
                    case (int)eEventTypes.LOG_SWITCHBOARD_LOGIN:
                        {
                            string[] sbLInParams = new[] { param1, source.name };
                            // Only the exact value "ko" counts as a failed login. Every other
                            // param1, including an empty one, gives the success text. param1 is
                            // also passed as the first template value.
                            if (param1 == "ko")
                                description = T.getText("STR_DESCRIPTION_SWB_LOGIN_FAILED", sbLInParams);
                            else
                                description = T.getText("STR_DESCRIPTION_SWB_LOGIN_SUCCESS", sbLInParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_KEY_CODE_INSERT:
                        {
                            // The tag is param1 without its first five characters, cut at the
                            // first ':' and trimmed at the end. Example: "code=1234 :x" becomes
                            // "1234 :x", then "1234 ", then "1234". A param1 shorter than five
                            // characters makes Substring throw. The user is read from param2
                            // through getUserFromParams.
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] kInsertParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName};
                            description = T.getText("STR_DESCRIPTION_KEY_CODE_INSERTED", kInsertParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_DOOR_CODE_INSERT:
                        {
                            // This case and the door and key code cases after it repeat the
                            // parsing of the key code insert case. Only the template key differs.
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] dInsertParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName };
                            description = T.getText("STR_DESCRIPTION_DOOR_CODE_INSERTED", dInsertParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_DOOR_CODE_DELETE:
                        {
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] dDeleteParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName };
                            description = T.getText("STR_DESCRIPTION_DOOR_CODE_DELETED", dDeleteParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_KEY_CODE_DELETE:
                        {
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] kDeleteParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName };
                            description = T.getText("STR_DESCRIPTION_KEY_CODE_DELETED", kDeleteParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_DOOR_CODE_SUSPEND:
                        {
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] kSuspendParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName };
                            description = T.getText("STR_DESCRIPTION_DOOR_CODE_SUSPENDED", kSuspendParams);
                        }                        
                        break;
                    case (int)eEventTypes.LOG_KEY_CODE_SUSPEND:
                        {
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] kpSuspendParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName };
                            description = T.getText("STR_DESCRIPTION_KEY_CODE_SUSPENDED", kpSuspendParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_DOOR_CODE_RESTORE:
                        {
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] dRestoreParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName };
                            description = T.getText("STR_DESCRIPTION_DOOR_CODE_RESTORED", dRestoreParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_KEY_CODE_RESTORE:
                        {
                            String tag = param1.Substring(5).Split(new char[] { ':' })[0].TrimEnd();
                            string[] rRestoreParams = new[] { source.mac, tag, this.getUserFromParams().DisplayName };
                            description = T.getText("STR_DESCRIPTION_KEY_CODE_RESTORED", rRestoreParams);
                        }                        
                        break;
                    case (int)eEventTypes.LOG_KEYS_CHANGED:
                        {
                            // Only the exact param2 values lock, unlock and installer set a
                            // description. Any other value leaves description as the empty string
                            // it was initialised to, not raw.
                            String log2Content = param2;
                            string[] keysChangedParams = new[] { source.mac };
                            if (log2Content == "lock")
                                description =  T.getText("STR_DESCRIPTION_SYSTEM_LOCKED", keysChangedParams);
                            else if (log2Content == "unlock")
                                description =  T.getText("STR_DESCRIPTION_SYSTEM_UNLOCKED", keysChangedParams);
                            else if (log2Content == "installer")
                                description =  T.getText("STR_DESCRIPTION_INSTALLER_KEY_CHANGED", keysChangedParams);
                        }
                        break;

                    case (int)eEventTypes.LOG_DEVICE_STATUS:
                        {
                            // The device type goes through getLocalizedDeviceType, so an unmapped
                            // code appears as an empty string inside the text. Any param1 other
                            // than alive or broken shows raw.
                            string[] statusParams = new[] { source.getLocalizedDeviceType(), source.name, source.mac };
                            if (param1 == "alive")
                                description = T.getText("STR_DESCRIPTION_STATUS_CHANGED_ALIVE", statusParams);
                            else if (param1 == "broken")
                                description = T.getText("STR_DESCRIPTION_STATUS_CHANGED_BROKEN", statusParams);
                            else
                                description = raw;
                        }
                        break;
                    case (int)eEventTypes.LOG_DOOR_GATE_EKEY_VALIDATION:
                        {
                            // isLocalTransmit records that the destination name was door, gate or
                            // door|gate. Only then is the ok or ko outcome from param2 appended; a
                            // raw fallback gets no suffix.
                            bool isLocalTransmit = true;
                            // getUserFromParams reads param1 here (fields 1 to 3), because this
                            // event code is one of its two special cases.
                            string[] sourceNameKeyPar = new[] { this.getUserFromParams().DisplayName, source.name };
                            if (destination.name == "door")
                            {
                                description = T.getText("STR_DESCRIPTION_EKEY_VALIDATION_DOOR", sourceNameKeyPar);
                            }
                            else if (destination.name == "gate")
                            {
                                description = T.getText("STR_DESCRIPTION_EKEY_VALIDATION_GATE", sourceNameKeyPar);
                            }
                            else if (destination.name == "door|gate")
                            {
                                description = T.getText("STR_DESCRIPTION_EKEY_VALIDATION_DOOR_GATE", sourceNameKeyPar);
                            }
                            else
                            {
                                isLocalTransmit = false;
                                this.description = this.raw;
                            }

                            if (isLocalTransmit)
                            {
                                // Any param2 other than ok or ko adds nothing. This case joins the
                                // outcome with ", ", while the keycode case below uses ". ".
                                if (param2 == "ok")
                                {
                                    description = description + ", " + T.getText("STR_REQUEST_SUCCEDED") + ".";
                                }
                                else if (param2 == "ko")
                                {
                                    description = description + ", " + T.getText("STR_REQUEST_REJECTED") + ".";
                                }
                            }
                        }
                        break;
                    case (int)eEventTypes.LOG_DOOR_GATE_KEYCODE_VALIDATION:
                        {
                            bool isLocalTransmit = true;
                            // Field 4 of param1 is a visitor pass tag. Example:
                            // "k;12;Main;Hall;VP7" gives the user Id "12" through
                            // getUserFromParams and the tag "VP7". A non-empty tag selects the
                            // WITH_VISITOR_PASS variant, with the tag as the first value.
                            string[] parsStr = param1.Split(new char[] { ';' });
                            String tag = "";
                            if (parsStr.Length > 4)
                                tag = parsStr[4];

                            string[] keyCodePars = new[] { this.getUserFromParams().DisplayName, source.name };
                            string[] visitorCardPasses = new[] { tag, this.getUserFromParams().DisplayName, source.name };
                            if (destination.name == "door")
                            {
                                description = tag.Length > 0
                                    ? T.getText("STR_DESCRIPTION_KEYCODE_VALIDATION_DOOR_WITH_VISTOR_PASS", visitorCardPasses)
                                    : T.getText("STR_DESCRIPTION_KEYCODE_VALIDATION_DOOR", keyCodePars);
                            }
                            else if (destination.name == "gate")
                            {
                                description = tag.Length > 0
                                    ? T.getText("STR_DESCRIPTION_KEYCODE_VALIDATION_GATE_WITH_VISITOR_PASS", visitorCardPasses)
                                    : T.getText("STR_DESCRIPTION_KEYCODE_VALIDATION_GATE", keyCodePars);
                            }
                            else if (destination.name == "door|gate")
                            {
                                description = tag.Length > 0
                                    ? T.getText("STR_DESCRIPTION_KEYCODE_VALIDATION_DOOR_GATE_WITH_VISITOR_PASS", visitorCardPasses)
                                    : T.getText("STR_DESCRIPTION_KEYCODE_VALIDATION_DOOR_GATE", keyCodePars);
                            }
                            else
                            {
                                isLocalTransmit = false;
                                description = raw;
                            }

                            if (isLocalTransmit)
                            {
                                if (param2 == "ok")
                                {
                                    description = description + ". " + T.getText("STR_REQUEST_SUCCEDED") + ".";
                                }
                                else if (param2 == "ko")
                                {
                                    description = description + ". " + T.getText("STR_REQUEST_REJECTED") + ".";
                                }
                            }
                        }
                        break;
                    case (int)eEventTypes.LOG_LIFT_ACTIVATION:
                        {
                            String calledFloor = destination.name;
                            // The destination floor is field 1 of param2, and "???" when param2
                            // has no ';'. Example: "3;7" gives "7".
                            String destinationFloor = "???";
                            String[] vect = param2.Split(new char[] { ';' });
                            if (vect.Length > 1)
                                destinationFloor = vect[1];
                            String switchboardName = source.name;
                            string[] liftInterfaceAct2Params;
                            // An empty param1 selects the three-value text led by the switchboard
                            // name. A non-empty param1 is taken as the resident name and selects
                            // the four-value text.
                            if (param1 == "")
                            {
                                liftInterfaceAct2Params = new[] { switchboardName, calledFloor, destinationFloor };
                                description = T.getText("STR_DESCRIPTION_LIFT_IFC_ACTIVATED2", liftInterfaceAct2Params);
                            }
                            else
                            {
                                String residentName = param1;
                                string[] liftInterfaceAct1Params = new[] { residentName, calledFloor, destinationFloor, switchboardName };
                                description = T.getText("STR_DESCRIPTION_LIFT_IFC_ACTIVATED1", liftInterfaceAct1Params);
                            }
                        }
                        break;
                    case (int)eEventTypes.LOG_LIFT_SWB_DEACTIVATION:
                        {
                            String calledFloor = destination.name;
                            // Same layout as activation, but a missing floor is shown as an empty
                            // string rather than "???".
                            String destinationFloor = "";
                            String[] vect = param2.Split(new char[] { ';' });
                            if (vect.Length > 1)
                                destinationFloor = vect[1];
                            String switchboardName = source.name;
                            string[] liftInterfaceDeact2Params;
                            if (param1 == "")
                            {
                                liftInterfaceDeact2Params = new[] { switchboardName, calledFloor, destinationFloor };
                                description = T.getText("STR_DESCRIPTION_LIFT_IFC_DEACTIVATED2", liftInterfaceDeact2Params);
                            }
                            else
                            {
                                string residentName = param1;
                                string[] liftInterfaceDeact1Params = new[] { residentName, calledFloor, destinationFloor, switchboardName };
                                description = T.getText("STR_DESCRIPTION_LIFT_IFC_DEACTIVATED1", liftInterfaceDeact1Params);
                            }
                        }
                        break;
                    case (int)eEventTypes.LOG_LIFT_INT_LOCKED:
                        {
                            String liftName = destination.name;
                            // Only the lift name, taken from the destination, is passed for a
                            // lock.
                            string[] liftLockedParams = new[] { liftName };
                            description = T.getText("STR_DESCRIPTION_LIFT_IFC_LOCKED", liftLockedParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_LIFT_INT_UNLOCKED:
                        {
                            String switchboardName = source.name;
                            String liftName = destination.name;
                            // An unlock passes the lift name first and then the switchboard that
                            // sent the event.
                            string[] liftUnlockedParams = new[] { liftName, switchboardName };
                            description = T.getText("STR_DESCRIPTION_LIFT_IFC_UNLOCKED", liftUnlockedParams);
                        }
                        break;
                    case (int)eEventTypes.LOG_SWITCHBOARD_LOGOUT:
                        {
                            string[] sbLOutParams = new[] { param1, source.name };
                            description = T.getText("STR_DESCRIPTION_SWB_LOGOUT", sbLOutParams);
                        }
                        break;
                    // Event codes without their own case show the raw dump.
                    default:
                        description = raw;
                        break;
                }
            }

            /// <summary>
            /// For the seven alarm event codes, strips the first and last character of param1,
            /// takes the text up to the first ',' and maps it with alarmToInt. Every other event
            /// code gives UNKNOWN_ALARM (0). Example: "(fire_alarm,2)" becomes "fire_alarm", which
            /// maps to ALARM_FIRE, 5. For alarm codes param1 needs at least two characters or
            /// Substring throws.
            /// </summary>
            public Int32 getAlarmType()
            {
                Int32 alarmType = (int)eAlarmType.UNKNOWN_ALARM;
                if (eventType == (int)eEventTypes.LOG_ALARM ||
                    eventType == (int)eEventTypes.LOG_ALARM_ASK_RESET ||
                    eventType == (int)eEventTypes.LOG_ALARM_ASK_TO_HANDLE ||
                    eventType == (int)eEventTypes.LOG_ALARM_DISPLAYED ||
                    eventType == (int)eEventTypes.LOG_ALARM_HANDLED ||
                    eventType == (int)eEventTypes.LOG_ALARM_LOCAL_RESET ||
                    eventType == (int)eEventTypes.LOG_ALARM_RESET)
                {
                    alarmType = ((int)alarmToInt(param1.Substring(1, param1.Length - 2).Split(new char[] { ',' })[0]));
                }
                return alarmType;
            }

            /// <summary>
            /// Needs an exact, case-sensitive match of the alarm word; anything else, including
            /// "Fire_alarm", gives UNKNOWN_ALARM. It never returns ALARM_ALL, and every value it
            /// returns is a key of _alarms.
            /// </summary>
            public static eAlarmType alarmToInt(String alarm)
            {
                if (alarm == "panic_alarm")
                    return eAlarmType.ALARM_PANIC;
                else if (alarm == "fire_alarm")
                    return eAlarmType.ALARM_FIRE;
                else if (alarm == "gas_alarm")
                    return eAlarmType.ALARM_GAS;
                else if (alarm == "flooding")
                    return eAlarmType.ALARM_FLOODING;
                else if (alarm == "intrusion")
                    return eAlarmType.ALARM_INTRUSION;
                else if (alarm == "coercion")
                    return eAlarmType.ALARM_COERCION;
                else if (alarm == "tamper")
                    return eAlarmType.ALARM_TAMPER;
                else if (alarm == "help")
                    return eAlarmType.ALARM_HELP;
                else if (alarm == "system_failure")
                    return eAlarmType.ALARM_SYSTEM_FAILURE;
                else if (alarm == "door_forced")
                    return eAlarmType.ALARM_DOOR_FORCED;
                else if (alarm == "burglar")
                    return eAlarmType.ALARM_BURGLAR;
                else if (alarm == "low_battery")
                    return eAlarmType.ALARM_LOW_BATTERY;
                else if (alarm == "door_left_open")
                    return eAlarmType.ALARM_LEFT_DOOR_OPEN;
                else if (alarm == "generic_alarm")
                    return eAlarmType.ALARM_GENERIC;
                return eAlarmType.UNKNOWN_ALARM;
            }

            /// <summary>
            /// By default takes Id, FirstName and LastName from fields 0 to 2 of param2 and needs
            /// at least three fields. For the two door/gate validation codes it reads param1, needs
            /// four fields and skips field 0. Example: param2 "12;Main;Hall" gives Id "12"; param1
            /// "k;12;Main;Hall" on a validation row gives the same result.
            /// </summary>
            public personInfo getUserFromParams()
            {
                personInfo result = new personInfo();
                String resFirstParam = param2;
                int numToSplit = 3;
                int offsetFromSplitResult = 0;

                if (eventType == (int)eEventTypes.LOG_DOOR_GATE_KEYCODE_VALIDATION || eventType == (int)eEventTypes.LOG_DOOR_GATE_EKEY_VALIDATION)
                {
                    resFirstParam = param1;
                    numToSplit = 4;
                    offsetFromSplitResult = 1;
                }

                String[] splittedArray = resFirstParam.Split(new char[] { ';' });
                // Split never returns null, so only the field count decides. Too few fields yield
                // Id "-1" with the STR_AN_UNKNOWN_USER text as LastName and no FirstName set.
                // getFilteredQueryResults compares that Id with the selected Ids.
                if (splittedArray != null && splittedArray.Length >= numToSplit)
                {
                    result.Id = splittedArray[offsetFromSplitResult];
                    result.FirstName = splittedArray[offsetFromSplitResult + 1];
                    result.LastName = splittedArray[offsetFromSplitResult + 2];
                }
                else
                {
                    result.Id = "-1";
                    result.LastName = T.getText("STR_AN_UNKNOWN_USER");
                }
                return result;
            }

            /// <summary>
            /// True when the source MAC equals from.mac, or when the source topological code starts
            /// with from.topologic after every '#' is removed. Example: the filter "0102##" becomes
            /// "0102" and matches a source "010203". A filter made only of '#' becomes empty and
            /// matches every row, and two empty MACs also count as equal.
            /// </summary>
            public Boolean isFrom(logAgent from)
            {
                if (source.mac == from.mac)
                    return true;

                String filter = from.topologic.Replace("#", "");
                return source.topologic.StartsWith(filter);
            }

            /// <summary>
            /// Applies the same rule as isFrom to the destination agent.
            /// </summary>
            public Boolean isTo(logAgent to)
            {
                if (destination.mac == to.mac)
                    return true;

                String filter = to.topologic.Replace("#", "");
                return destination.topologic.StartsWith(filter);
            }
        }

        /// <summary>
        /// For each category (calls, door activity, user activity, diagnostic, alarms, other),
        /// holds a basic flag that includes the category and an advanced flag that narrows it to
        /// the selected items. It also keeps the event codes that belong to the category and those
        /// selections. Each Filter* method sets one category, and getFilteredQueryResults reads the
        /// fields directly.
        /// </summary>
        public class queryFilter
        {
            /// <summary>
            /// The filter* flags include a category at all. A category left false contributes no
            /// rows and keeps its counter at -1.
            /// </summary>
            public bool filterCalls = false;
            public bool filterDoorActivity = false;
            public bool filterUserActivity = false;
            public bool filterDiagnostic = false;
            public bool filterAlarms = false;
            public bool filterOtherMessages = false;

            /// <summary>
            /// The reallyFilter* flags are read only when the matching filter* flag is true. False
            /// keeps every row with one of the category's event codes.
            /// </summary>
            public bool reallyFilterCalls = false;
            public bool reallyFilterDoorActivity = false;
            public bool reallyFilterUserActivity = false;
            public bool reallyFilterDiagnostic = false;
            public bool reallyFilterAlarms = false;
            public bool reallyFilterOtherMessages = false;

            /// <summary>
            /// Topological prefixes for calls; an empty value means no restriction on that side.
            /// getFilteredQueryResults cuts codes ending in "##" to their first ten characters.
            /// </summary>
            public String callsSourceTopologic = "";
            public String callsDestinationTopologic = "";

            // eventTypesCalls
            public List<int> eventTypesCalls = new List<int>();

            // eventTypesDoorActivity
            public List<int> eventTypesDoorActivity = new List<int>();

            // eventTypesUserActivity
            public List<int> eventTypesUserActivity = new List<int>();

            // eventTypesDiagnostic
            public List<int> eventTypesDiagnostic = new List<int>();

            // eventTypesAlarms
            public List<int> eventTypesAlarms = new List<int>();

            // eventTypesOther
            public List<int> eventTypesOther = new List<int>();

            /// <summary>
            /// Selections for the advanced filters. Door and gate MACs are compared with the
            /// destination MAC, diagnostic MACs with the source MAC, user Ids with
            /// getUserFromParams and alarm codes with getAlarmType.
            /// </summary>
            public List<String> doorActivityMACs = new List<String>();
            public List<String> userActivityIds = new List<String>();
            public List<String> gateActivityMACs = new List<String>();
            public List<String> diagnosticMACs = new List<String>();
            public List<int> alarmTypes = new List<int>();


            /// <summary>
            /// An inclusive time window compared with eventDateTime; the defaults let every row
            /// through.
            /// </summary>
            public DateTime StartDate = DateTime.MinValue;
            public DateTime EndDate = DateTime.MaxValue;

            public queryFilter()
            {
            }

            /// <summary>
            /// Sets both call flags and the two prefixes, then rebuilds the five call event codes.
            /// Clearing first keeps repeated calls from adding the same codes again.
            /// </summary>
            public void FilterCalls(String topoSource, String topoDestination, Boolean basicFilterEnabled, Boolean advancedFilterEnabled)
            {
                this.filterCalls = basicFilterEnabled;
                this.reallyFilterCalls = advancedFilterEnabled;
                this.callsSourceTopologic = topoSource;
                this.callsDestinationTopologic = topoDestination;
                this.eventTypesCalls.Clear();
                this.eventTypesCalls.Add((int)eEventTypes.LOG_CALL_REQUEST);
                this.eventTypesCalls.Add((int)eEventTypes.LOG_CALL_ANSWER);
                this.eventTypesCalls.Add((int)eEventTypes.LOG_CALL_END);
                this.eventTypesCalls.Add((int)eEventTypes.LOG_CALL_FORWARDING);
                this.eventTypesCalls.Add((int)eEventTypes.LOG_CALL_REFERED);
            }
            /// <summary>
            /// The event list is rebuilt, but the MAC lists are only appended to, so calling this
            /// twice on one queryFilter keeps the earlier MACs. Any Type other than "door" is filed
            /// as a gate.
            /// </summary>
            public void FilterDoorActivity(List<doorInfo> selectedItems, Boolean basicFilterEnabled, Boolean advancedFilterEnabled)
            {
                this.filterDoorActivity = basicFilterEnabled;
                this.reallyFilterDoorActivity = advancedFilterEnabled;
                this.eventTypesDoorActivity.Clear();
                this.eventTypesDoorActivity.Add((int)eEventTypes.LOG_DOOR_GATE_OPENING);
                foreach (doorInfo di in selectedItems)
                {
                    if (di.Type == "door")
                    {
                        this.doorActivityMACs.Add(di.Mac);
                    }
                    else
                    {
                        this.gateActivityMACs.Add(di.Mac);
                    }
                }
            }
            /// <summary>
            /// Rebuilds the ten key, code and validation event codes and appends each selected
            /// person's Id. The Id list is not cleared.
            /// </summary>
            public void FilterUserActivity(List<personInfo> selectedItems, Boolean basicFilterEnabled, Boolean advancedFilterEnabled)
            {
                this.filterUserActivity = basicFilterEnabled;
                this.reallyFilterUserActivity = advancedFilterEnabled;
                this.eventTypesUserActivity.Clear();
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_DOOR_CODE_DELETE);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_DOOR_CODE_INSERT);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_DOOR_CODE_RESTORE);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_DOOR_CODE_SUSPEND);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_KEY_CODE_DELETE);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_KEY_CODE_INSERT);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_KEY_CODE_RESTORE);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_KEY_CODE_SUSPEND);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_DOOR_GATE_EKEY_VALIDATION);
                this.eventTypesUserActivity.Add((int)eEventTypes.LOG_DOOR_GATE_KEYCODE_VALIDATION);
                foreach (personInfo pi in selectedItems)
                {
                    this.userActivityIds.Add(pi.Id);
                }
            }
            /// <summary>
            /// Diagnostic covers only LOG_DEVICE_STATUS, and the selected MACs are appended to the
            /// existing list.
            /// </summary>
            public void FilterDiagnostic(List<String> selectedItems, Boolean basicFilterEnabled, Boolean advancedFilterEnabled)
            {
                this.filterDiagnostic = basicFilterEnabled;
                this.reallyFilterDiagnostic = advancedFilterEnabled;
                this.eventTypesDiagnostic.Clear();
                this.eventTypesDiagnostic.Add((int)eEventTypes.LOG_DEVICE_STATUS);
                this.diagnosticMACs.AddRange(selectedItems);
            }
            /// <summary>
            /// All seven alarm event codes belong to this category. The selected alarm codes are
            /// appended and later compared with getAlarmType of each row.
            /// </summary>
            public void FilterAlarms(List<alarmInfo> selectedItems, Boolean basicFilterEnabled, Boolean advancedFilterEnabled)
            {
                this.filterAlarms = basicFilterEnabled;
                this.reallyFilterAlarms = advancedFilterEnabled;
                this.eventTypesAlarms.Clear();
                this.eventTypesAlarms.Add((int)eEventTypes.LOG_ALARM);
                this.eventTypesAlarms.Add((int)eEventTypes.LOG_ALARM_ASK_RESET);
                this.eventTypesAlarms.Add((int)eEventTypes.LOG_ALARM_ASK_TO_HANDLE);
                this.eventTypesAlarms.Add((int)eEventTypes.LOG_ALARM_HANDLED);
                this.eventTypesAlarms.Add((int)eEventTypes.LOG_ALARM_RESET);
                this.eventTypesAlarms.Add((int)eEventTypes.LOG_ALARM_LOCAL_RESET);
                this.eventTypesAlarms.Add((int)eEventTypes.LOG_ALARM_DISPLAYED);
                foreach (alarmInfo ai in selectedItems)
                {
                    this.alarmTypes.Add(ai.Code);
                }
            }
            /// <summary>
            /// Here the event list is itself the selection, and nothing is added while the basic
            /// flag is off. With the advanced flag it holds the selected codes. Otherwise it holds
            /// all eleven codes from getOtherMessagesList of the model reached through
            /// Models.Instance.ModelSysLogs.
            /// </summary>
            public void FilterOtherMessages(List<logInfo> selectedItems, Boolean basicFilterEnabled, Boolean advancedFilterEnabled)
            {
                this.filterOtherMessages = basicFilterEnabled;
                this.reallyFilterOtherMessages = advancedFilterEnabled;
                this.eventTypesOther.Clear();
                if (basicFilterEnabled)
                {
                    if (advancedFilterEnabled)
                    {
                        foreach (logInfo li in selectedItems)
                        {
                            this.eventTypesOther.Add(li.Code);
                        }
                    }
                    else
                    {
                        foreach (logInfo li in Models.Instance.ModelSysLogs.getOtherMessagesList().Values)
                        {
                            this.eventTypesOther.Add(li.Code);
                        }
                    }
                }
            }
            /// <summary>
            /// Sets the inclusive window that getFilteredQueryResults compares with eventDateTime.
            /// </summary>
            public void SetTimeRange(DateTime startDate, DateTime endDate)
            {
                this.StartDate = startDate;
                this.EndDate = endDate;
            }
        }

        public enum eDisplayAs
        {
            eDisplayAsMACAddress = 0,
            eDisplayAsTopologic = 1,
            eDisplayAsResident = 2,
            eDisplayAsDeviceType = 3,
            eDisplayAsRaw = 4,
        }

        /// <summary>
        /// The lifecycle seen by ChangedStatus listeners: init sets NONE, and start, workOffline
        /// and resetLogsUI set READY. The load methods go from LOADING to LOAD_OK or LOAD_KO, with
        /// each query raising QUERY_START and, on success, QUERY_RESULTS_READY in between.
        /// </summary>
        public enum _States
        {
            STATE_NONE = 0,
            STATE_READY = 1,
            STATE_LOADING = 2,
            STATE_LOAD_OK = 3,
            STATE_LOAD_KO = 4,
            STATE_QUERY_START = 5,
            STATE_QUERY_RESULTS_READY = 6,
        }

        /// <summary>
        /// setSource sends use-remote-server for RemoteServer, and load-local-db with the file path
        /// for LocalDB.
        /// </summary>
        public enum eLogSource
        {
            RemoteServer = 0,
            LocalDB
        }

        /// <summary>
        /// Numeric codes carried in each LogRecord's eventType attribute. LogEventTypes has an
        /// entry for every value except LOG_NONE.
        /// </summary>
        public enum eEventTypes
        {
            LOG_NONE = 0,
            LOG_CALL_REQUEST = 1,
            LOG_CALL_ANSWER = 2,
            LOG_CALL_END = 3,
            LOG_CALL_FORWARDING = 4,
            LOG_DOOR_GATE_OPENING = 5,
            LOG_OUTPUT_ACTIVATION = 6,
            LOG_ALARM = 7,
            LOG_PRESENCE = 8,
            LOG_FW_UPGR_DOWNLOAD_STARTED = 9,
            LOG_FW_UPGR_STARTED = 10,
            LOG_FW_UPGR_COMPLETED = 11,
            LOG_FW_UPGR_FAILED = 12,
            LOG_ALARM_RESET = 13,
            LOG_DEVICE_STATUS = 14,
            LOG_LOGIN = 15,
            LOG_KEY_CODE_INSERT = 16,
            LOG_KEY_CODE_DELETE = 17,
            LOG_KEY_CODE_SUSPEND = 18,
            LOG_KEY_CODE_RESTORE = 19,
            LOG_DOOR_CODE_INSERT = 20,
            LOG_DOOR_CODE_DELETE = 21,
            LOG_DOOR_CODE_SUSPEND = 22,
            LOG_DOOR_CODE_RESTORE = 23,
            LOG_SWITCHBOARD_LOGIN = 24,
            LOG_DOOR_GATE_EKEY_VALIDATION = 25,
            LOG_DOOR_GATE_KEYCODE_VALIDATION = 26,
            LOG_ALARM_DISPLAYED = 27,
            LOG_CONFIG_CHANGED = 28,
            LOG_SWITCHBOARD_LOGOUT = 29,
            LOG_SWITCHBOARD_MODE = 30,
            LOG_ALARM_HANDLED = 31,
            LOG_ALARM_ASK_RESET = 32,
            LOG_ALARM_LOCAL_RESET = 33,
            LOG_ALARM_ASK_TO_HANDLE = 34,
            LOG_LIFT_INT_LOCKED = 35,
            LOG_LIFT_INT_UNLOCKED = 36,
            LOG_LIFT_ACTIVATION = 37,
            LOG_LIFT_SWB_DEACTIVATION = 38,
            LOG_KEYS_CHANGED = 39,
            LOG_CALL_REFERED = 40,
        }

        /// <summary>
        /// Codes used as keys of _alarms and returned by getAlarmType. ALARM_ALL has no _alarms
        /// entry, and alarmToInt never returns it.
        /// </summary>
        public enum eAlarmType
        {
            UNKNOWN_ALARM = 0,
            ALARM_ALL = 1,
            ALARM_PANIC = 2,
            ALARM_INTRUSION = 3,
            ALARM_FLOODING = 4,
            ALARM_FIRE = 5,
            ALARM_GAS = 6,
            ALARM_TAMPER = 7,
            ALARM_COERCION = 8,
            ALARM_DOOR_FORCED = 9,
            ALARM_LEFT_DOOR_OPEN = 10,
            ALARM_BURGLAR = 11,
            ALARM_SYSTEM_FAILURE = 12,
            ALARM_HELP = 13,
            ALARM_LOW_BATTERY = 14,
            ALARM_GENERIC = 15,
        }

        /// <summary>
        /// Created once by checkAndSetSubscription. downloadRemoteDB and setSource wait on it
        /// without a null check, so it must exist before they run. doGenericQuery returns false
        /// when it is missing.
        /// </summary>
        internal PubSubSubscriber_StdInt _StdIntSubscriber;
        /// <summary>
        /// Per-instance table from device type codes to English names. Code 28 is "Unknown", the
        /// type a blank logAgent gets.
        /// </summary>
        internal Dictionary<int, string> UPTKDevices = new Dictionary<int, string>();

        /// <summary>
        /// Static and shared by all instances, because logDataRow reads it while parsing. Each
        /// constructor clears and refills it.
        /// </summary>
        internal static Dictionary<int, logInfo> LogEventTypes = new Dictionary<int, logInfo>();
        /// <summary>
        /// Rows from the last loadResults, in reverse document order; null before any load.
        /// </summary>
        internal logDataRow[] _remoteCSVData;
        /// <summary>
        /// Static alarm table, replaced by a new dictionary on each construction. getAlarms hands
        /// out this same object.
        /// </summary>
        internal static Dictionary<int, alarmInfo> _alarms;
        /// <summary>
        /// Outcome of the last load. It is written on the worker thread and read in
        /// RunWorkerCompleted.
        /// </summary>
        internal Boolean mSysLogLoadOk = true;
        /// <summary>
        /// Distinct non-empty MACs seen as source or destination in the last load, in first-seen
        /// order.
        /// </summary>
        internal List<String> _macAddresses = new List<string>();
        /// <summary>
        /// Both start at the opposite extremes so that the first row sets them. loadResults only
        /// widens them and never resets them between loads.
        /// </summary>
        internal DateTime _minDateTime = DateTime.MaxValue;
        internal DateTime _maxDateTime = DateTime.MinValue;
        private _States _State = _States.STATE_NONE;
        /// <summary>
        /// Rows counted by the last getFilteredQueryResults; -1 means the category was not enabled
        /// in that filter.
        /// </summary>
        internal int mDoorActivityCounter = -1;
        internal int mCallActivityCounter = -1;
        internal int mLiftActivityCounter = -1;

        public int DoorActivityCounter { get { return mDoorActivityCounter; } }
        public int CallActivityCounter { get { return mCallActivityCounter; } }
        public int LiftActivityCounter { get { return mLiftActivityCounter; } }
        public _States State { get { return this._State; } }

        /// <summary>
        /// Fills the three lookup tables and hooks DeviceEnumerateStart, so the subscription is set
        /// up once an interface is chosen. Because LogEventTypes and _alarms are static,
        /// constructing a second model rebuilds them for every row parsed afterwards.
        /// </summary>
        public SysLogsModel()
        {
            Logger.log("SysLogsModel::CTOR");

            this.UPTKDevices.Add(0, "Video Doorphone");
            this.UPTKDevices.Add(1, "Call Module");
            this.UPTKDevices.Add(2, "Switchboard");
            this.UPTKDevices.Add(4, "Alarm Sensor");
            this.UPTKDevices.Add(9, "All Devices");
            this.UPTKDevices.Add(10, "Special Decoder");
            this.UPTKDevices.Add(11, "Lift Interface");
            this.UPTKDevices.Add(12, "Lift Interface Controller");
            this.UPTKDevices.Add(14, "Call Forwarder");
            this.UPTKDevices.Add(15, "Pacm");
            this.UPTKDevices.Add(16, "Audio Doorphone");
            this.UPTKDevices.Add(17, "Keyreader");
            this.UPTKDevices.Add(19, "PEIP");
            this.UPTKDevices.Add(20, "Diagnostic Tool");
            this.UPTKDevices.Add(21, "Clock");
            this.UPTKDevices.Add(22, "Gateway");
            this.UPTKDevices.Add(23, "NorviDor Server");
            this.UPTKDevices.Add(24, "IPerTalk");
            this.UPTKDevices.Add(25, "IPassan");
            this.UPTKDevices.Add(26, "Modular Calling Station");
            this.UPTKDevices.Add(27, "NorviDor Installer Tools");
            this.UPTKDevices.Add(28, "Unknown");

            // Clearing first avoids the duplicate-key exception Dictionary.Add would throw when a
            // second model is constructed.
            SysLogsModel.LogEventTypes.Clear();
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_CALL_REQUEST, new logInfo((int)eEventTypes.LOG_CALL_REQUEST, "CALL_REQUEST"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_CALL_ANSWER, new logInfo((int)eEventTypes.LOG_CALL_ANSWER, "CALL_ANSWER"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_CALL_END, new logInfo((int)eEventTypes.LOG_CALL_END, "CALL_END"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_CALL_FORWARDING, new logInfo((int)eEventTypes.LOG_CALL_FORWARDING, "CALL_FORWARDING"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DOOR_GATE_OPENING, new logInfo((int)eEventTypes.LOG_DOOR_GATE_OPENING, "DOOR_GATE_OPENING"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_OUTPUT_ACTIVATION, new logInfo((int)eEventTypes.LOG_OUTPUT_ACTIVATION, "OUTPUT_ACTIVATION"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_ALARM, new logInfo((int)eEventTypes.LOG_ALARM, "ALARM"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_PRESENCE, new logInfo((int)eEventTypes.LOG_PRESENCE, "PRESENCE"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_FW_UPGR_DOWNLOAD_STARTED, new logInfo((int)eEventTypes.LOG_FW_UPGR_DOWNLOAD_STARTED, "FW_UPGR_DOWNLOAD_STARTED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_FW_UPGR_STARTED, new logInfo((int)eEventTypes.LOG_FW_UPGR_STARTED, "FW_UPGR_STARTED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_FW_UPGR_COMPLETED, new logInfo((int)eEventTypes.LOG_FW_UPGR_COMPLETED, "FW_UPGR_COMPLETED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_FW_UPGR_FAILED, new logInfo((int)eEventTypes.LOG_FW_UPGR_FAILED, "FW_UPGR_FAILED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_ALARM_RESET, new logInfo((int)eEventTypes.LOG_ALARM_RESET, "ALARM_RESET"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DEVICE_STATUS, new logInfo((int)eEventTypes.LOG_DEVICE_STATUS, "DEVICE_STATUS"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_LOGIN, new logInfo((int)eEventTypes.LOG_LOGIN, "LOGIN"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_KEY_CODE_INSERT, new logInfo((int)eEventTypes.LOG_KEY_CODE_INSERT, "KEY_CODE_INSERT"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_KEY_CODE_DELETE, new logInfo((int)eEventTypes.LOG_KEY_CODE_DELETE, "KEY_CODE_DELETE"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_KEY_CODE_SUSPEND, new logInfo((int)eEventTypes.LOG_KEY_CODE_SUSPEND, "KEY_CODE_SUSPEND"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_KEY_CODE_RESTORE, new logInfo((int)eEventTypes.LOG_KEY_CODE_RESTORE, "KEY_CODE_RESTORE"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DOOR_CODE_INSERT, new logInfo((int)eEventTypes.LOG_DOOR_CODE_INSERT, "DOOR_CODE_INSERT"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DOOR_CODE_DELETE, new logInfo((int)eEventTypes.LOG_DOOR_CODE_DELETE, "DOOR_CODE_DELETE"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DOOR_CODE_SUSPEND, new logInfo((int)eEventTypes.LOG_DOOR_CODE_SUSPEND, "DOOR_CODE_SUSPEND"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DOOR_CODE_RESTORE, new logInfo((int)eEventTypes.LOG_DOOR_CODE_RESTORE, "DOOR_CODE_RESTORE"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_SWITCHBOARD_LOGIN, new logInfo((int)eEventTypes.LOG_SWITCHBOARD_LOGIN, "SWITCHBOARD_LOGIN"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DOOR_GATE_EKEY_VALIDATION, new logInfo((int)eEventTypes.LOG_DOOR_GATE_EKEY_VALIDATION, "DOOR_GATE_EKEY_VALIDATION"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_DOOR_GATE_KEYCODE_VALIDATION, new logInfo((int)eEventTypes.LOG_DOOR_GATE_KEYCODE_VALIDATION, "DOOR_GATE_KEYCODE_VALIDATION"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_ALARM_DISPLAYED, new logInfo((int)eEventTypes.LOG_ALARM_DISPLAYED, "ALARM_DISPLAYED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_CONFIG_CHANGED, new logInfo((int)eEventTypes.LOG_CONFIG_CHANGED, "CONFIG_CHANGED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_SWITCHBOARD_LOGOUT, new logInfo((int)eEventTypes.LOG_SWITCHBOARD_LOGOUT, "SWITCHBOARD_LOGOUT"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_SWITCHBOARD_MODE, new logInfo((int)eEventTypes.LOG_SWITCHBOARD_MODE, "SWITCHBOARD_MODE"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_ALARM_HANDLED, new logInfo((int)eEventTypes.LOG_ALARM_HANDLED, "ALARM_HANDLED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_ALARM_ASK_RESET, new logInfo((int)eEventTypes.LOG_ALARM_ASK_RESET, "ALARM_ASK_RESET"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_ALARM_LOCAL_RESET, new logInfo((int)eEventTypes.LOG_ALARM_LOCAL_RESET, "ALARM_LOCAL_RESET"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_ALARM_ASK_TO_HANDLE, new logInfo((int)eEventTypes.LOG_ALARM_ASK_TO_HANDLE, "ALARM_ASK_TO_HANDLE"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_LIFT_INT_LOCKED, new logInfo((int)eEventTypes.LOG_LIFT_INT_LOCKED, "LIFT_INT_LOCKED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_LIFT_INT_UNLOCKED, new logInfo((int)eEventTypes.LOG_LIFT_INT_UNLOCKED, "LIFT_INT_UNLOCKED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_LIFT_ACTIVATION, new logInfo((int)eEventTypes.LOG_LIFT_ACTIVATION, "LIFT_ACTIVATION"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_LIFT_SWB_DEACTIVATION, new logInfo((int)eEventTypes.LOG_LIFT_SWB_DEACTIVATION, "LIFT_SWB_DEACTIVATION"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_KEYS_CHANGED, new logInfo((int)eEventTypes.LOG_KEYS_CHANGED, "LOG_KEYS_CHANGED"));
            SysLogsModel.LogEventTypes.Add((int)eEventTypes.LOG_CALL_REFERED, new logInfo((int)eEventTypes.LOG_CALL_REFERED, "CALL_REFERED"));

            SysLogsModel._alarms = new Dictionary<int, alarmInfo>();
            SysLogsModel._alarms.Add((int)eAlarmType.UNKNOWN_ALARM, new alarmInfo((int)eAlarmType.UNKNOWN_ALARM, T.getText("STR_ALARM_UNKNOWN")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_PANIC, new alarmInfo((int)eAlarmType.ALARM_PANIC, T.getText("STR_ALARM_PANIC")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_INTRUSION, new alarmInfo((int)eAlarmType.ALARM_INTRUSION, T.getText("STR_ALARM_INTRUSION")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_FLOODING, new alarmInfo((int)eAlarmType.ALARM_FLOODING, T.getText("STR_ALARM_FLOODING")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_FIRE, new alarmInfo((int)eAlarmType.ALARM_FIRE, T.getText("STR_ALARM_FIRE")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_GAS, new alarmInfo((int)eAlarmType.ALARM_GAS, T.getText("STR_ALARM_GAS")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_TAMPER, new alarmInfo((int)eAlarmType.ALARM_TAMPER, T.getText("STR_ALARM_TAMPER")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_COERCION, new alarmInfo((int)eAlarmType.ALARM_COERCION, T.getText("STR_ALARM_COERCION")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_DOOR_FORCED, new alarmInfo((int)eAlarmType.ALARM_DOOR_FORCED, T.getText("STR_ALARM_DOOR_FORCED")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_LEFT_DOOR_OPEN, new alarmInfo((int)eAlarmType.ALARM_LEFT_DOOR_OPEN, T.getText("STR_ALARM_LEFT_DOOR_OPEN")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_BURGLAR, new alarmInfo((int)eAlarmType.ALARM_BURGLAR, T.getText("STR_ALARM_BURGLAR")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_SYSTEM_FAILURE, new alarmInfo((int)eAlarmType.ALARM_SYSTEM_FAILURE, T.getText("STR_ALARM_SYSTEM_FAILURE")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_HELP, new alarmInfo((int)eAlarmType.ALARM_HELP, T.getText("STR_ALARM_HELP")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_LOW_BATTERY, new alarmInfo((int)eAlarmType.ALARM_LOW_BATTERY, T.getText("STR_ALARM_LOW_BATTERY")));
            SysLogsModel._alarms.Add((int)eAlarmType.ALARM_GENERIC, new alarmInfo((int)eAlarmType.ALARM_GENERIC, T.getText("STR_ALARM_GENERIC")));

            // The handler only subscribes while UPTKManager has a selected interface.
            UPTKManager.Instance.DeviceEnumerateStart += new EventHandler(Instance_DeviceEnumerateStart);
        }

        /// <summary>
        /// TryGetValue sets res to null when the code is missing, so it is reset to "Unknown".
        /// Example: code 3 is not in UPTKDevices and returns "Unknown", while code 16 returns
        /// "Audio Doorphone".
        /// </summary>
        public String getDeviceTypeByCode(int code)
        {
            String res = "Unknown";
            if (!this.UPTKDevices.TryGetValue(code, out res))
                res = "Unknown";
            return res;
        }

        /// <summary>
        /// Returns the DisplayName stored for the code, or "Unknown" for a code LogEventTypes
        /// lacks, such as 0.
        /// </summary>
        public string getEventTypeByCode(int code)
        {
            string res = "Unknown";
            logInfo li = null;
            if (SysLogsModel.LogEventTypes.TryGetValue(code, out li))
            {
                res = li.DisplayName;
            }
            return res;
        }
        /// <summary>
        /// Builds a new dictionary on each call with eleven codes, none of which belongs to another
        /// queryFilter category. The logInfo values are the objects held in LogEventTypes, not
        /// copies.
        /// </summary>
        public Dictionary<int, logInfo> getOtherMessagesList()
        {
            Dictionary<int, logInfo> dict = new Dictionary<int, logInfo>();
            dict[(int)eEventTypes.LOG_OUTPUT_ACTIVATION] = LogEventTypes[(int)eEventTypes.LOG_OUTPUT_ACTIVATION];
            dict[(int)eEventTypes.LOG_LOGIN] = LogEventTypes[(int)eEventTypes.LOG_LOGIN];
            dict[(int)eEventTypes.LOG_SWITCHBOARD_LOGIN] = LogEventTypes[(int)eEventTypes.LOG_SWITCHBOARD_LOGIN];
            dict[(int)eEventTypes.LOG_SWITCHBOARD_LOGOUT] = LogEventTypes[(int)eEventTypes.LOG_SWITCHBOARD_LOGOUT];
            dict[(int)eEventTypes.LOG_SWITCHBOARD_MODE] = LogEventTypes[(int)eEventTypes.LOG_SWITCHBOARD_MODE];
            dict[(int)eEventTypes.LOG_CONFIG_CHANGED] = LogEventTypes[(int)eEventTypes.LOG_CONFIG_CHANGED];
            dict[(int)eEventTypes.LOG_KEYS_CHANGED] = LogEventTypes[(int)eEventTypes.LOG_KEYS_CHANGED];
            dict[(int)eEventTypes.LOG_LIFT_INT_LOCKED] = LogEventTypes[(int)eEventTypes.LOG_LIFT_INT_LOCKED];
            dict[(int)eEventTypes.LOG_LIFT_INT_UNLOCKED] = LogEventTypes[(int)eEventTypes.LOG_LIFT_INT_UNLOCKED];
            dict[(int)eEventTypes.LOG_LIFT_ACTIVATION] = LogEventTypes[(int)eEventTypes.LOG_LIFT_ACTIVATION];
            dict[(int)eEventTypes.LOG_LIFT_SWB_DEACTIVATION] = LogEventTypes[(int)eEventTypes.LOG_LIFT_SWB_DEACTIVATION];

            return dict;
        }

        /// <summary>
        /// Returns the shared static dictionary itself, so a caller's changes show up in every
        /// alarm description built afterwards.
        /// </summary>
        public Dictionary<int, alarmInfo> getAlarms()
        {
            return _alarms;
        }

        /// <summary>
        /// Raised by changeState on whatever thread called it; read State inside the handler to get
        /// the new value.
        /// </summary>
        public event EventHandler ChangedStatus;
        protected virtual void OnChangedStatus()
        {
            if (ChangedStatus != null)
                ChangedStatus(this, new EventArgs());
        }

        public event DateReceivedHandler DateReceived;
        public delegate void DateReceivedHandler(object sender, String utcdate, String localdate, int epoch);
        protected virtual void OnDateReceived(String utcdate, String localdate, int epoch)
        {
            if (DateReceived != null)
                DateReceived(this, utcdate, localdate, epoch);
        }


        /// <summary>
        /// Sets up the subscription only when UPTKManager has an interface selected.
        /// checkAndSetSubscription does nothing once the subscriber exists.
        /// </summary>
        public void Instance_DeviceEnumerateStart(object sender, EventArgs e)
        {
            if (UPTKManager.Instance.SelectedInterface != null)
                this.checkAndSetSubscription();
        }

        /// <summary>
        /// Resets the reported state to NONE without touching loaded data.
        /// </summary>
        public void init()
        {
            changeState(_States.STATE_NONE);
        }

        /// <summary>
        /// Subscribes, if that has not happened yet, before reporting READY, so later requests find
        /// _StdIntSubscriber.
        /// </summary>
        public void workOffline()
        {
            checkAndSetSubscription();
            changeState(_States.STATE_READY);
        }
        /// <summary>
        /// Releases only the subscriber. The static tables and the loaded rows remain.
        /// </summary>
        public void Dispose()
        {
            Logger.log("SysLog Model disposed.");
            if(_StdIntSubscriber != null)
                _StdIntSubscriber.Dispose();
        }



        #region ACTION_COMMANDS

        /// <summary>
        /// Has the interface fetch the remote log database into localFileName and waits for the
        /// download notification. It then loads that file and runs an unfiltered query, all on a
        /// BackgroundWorker. The state becomes LOADING now, and LOAD_OK or LOAD_KO when the worker
        /// completes.
        /// </summary>
        public void downloadLogDB( String localFileName)
        {
            changeState(_States.STATE_LOADING);

            BackgroundWorker bw = new BackgroundWorker();
            // ReportProgress throws unless WorkerReportsProgress is true.
            bw.WorkerReportsProgress = true;
            bw.DoWork += (o, args) =>
            {
                BackgroundWorker worker = o as BackgroundWorker;

                // Reset before sending, so the wait loop below only sees the outcome of this
                // download. _StdIntSubscriber_NewSubscriberMessage sets eOK, and downloadRemoteDB
                // sets eKO or eTimeout.
                mServerResponse = eServerResponse.eNA;
                worker.ReportProgress(5);
                System.Threading.Thread.Sleep(1000);
                worker.ReportProgress(25);
                // info to server
                setSource(eLogSource.RemoteServer, "");
                System.Threading.Thread.Sleep(1000);
                // Blocks for up to 120 s. An ok reply leaves mServerResponse at eNA, because
                // success is recorded only when the db-downloaded-successfully notification
                // arrives.
                downloadRemoteDB(localFileName);


                // Polls once a second for at most 45 s. Because of the post-decrement, the first
                // report is 70 - 44 = 26 and the last 70 - 0 = 70. ProgressChanged handles none of
                // these values, so the loading text stays on the extracting message while waiting.
                int timeout = 45;
                while (mServerResponse == eServerResponse.eNA && timeout-- > 0)
                {
                    worker.ReportProgress(70 - timeout);
                    System.Threading.Thread.Sleep(1000);
                }

                // Only eOK continues. eKO, eTimeout, or a wait that ran out while still at eNA,
                // all end in LOAD_KO.
                if (mServerResponse == eServerResponse.eOK)
                {
                    setSource(eLogSource.LocalDB, localFileName);
                    System.Threading.Thread.Sleep(1000);
                    // The unfiltered query below sends "||||||" (seven empty fields). It raises
                    // QUERY_START and QUERY_RESULTS_READY from this worker thread, before the
                    // completion handler sets LOAD_OK.
                    worker.ReportProgress(75);
                    // empty filters
                    doGenericQuery("", "", "", "", "", "", "");

                    System.Threading.Thread.Sleep(1000);
                    worker.ReportProgress(100);
                    System.Threading.Thread.Sleep(1000);

                    this.mSysLogLoadOk = true;
                }
                else
                {
                    this.mSysLogLoadOk = false;
                }
            };
            // Runs through the synchronization context captured by RunWorkerAsync. It changes the
            // loading form's text only when frmLoading.getInstance() returns a form, and ignores
            // every other percentage.
            bw.ProgressChanged += (o, args) =>
            {
                switch (args.ProgressPercentage)
                {
                    case 5:
                        if (frmLoading.getInstance() != null)
                        {
                            frmLoading.getInstance().setText(T.getText("STR_CONTACTING_SERVER"));
                        }
                        break;
                    case 25:
                        if (frmLoading.getInstance() != null)
                        {
                            frmLoading.getInstance().setText(T.getText("STR_PROGRESS_EXTRACTING_LOGS"));
                        }
                        break;
                    case 75:
                        if (frmLoading.getInstance() != null)
                        {
                            frmLoading.getInstance().setText(T.getText("STR_QUERYING_DB"));
                        }
                        break;
                    case 100:
                        if (frmLoading.getInstance() != null)
                        {
                            frmLoading.getInstance().setText(T.getText("STR_PROGRESS_DONE"));
                        }
                        break;
                    default:
                        break;
                }
            };
            // args.Error is non-null when DoWork threw, for example on malformed XML in
            // loadResults, and that also ends in LOAD_KO.
            bw.RunWorkerCompleted += (o, args) =>
            {
                if (args.Error == null && this.mSysLogLoadOk)
                {
                    changeState(_States.STATE_LOAD_OK);
                }
                else
                {
                    changeState(_States.STATE_LOAD_KO);
                }
            };
            // Returns at once; the outcome arrives only through ChangedStatus.
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Loads the log from the given source with the given filters on a worker thread. The final
        /// state depends on mSysLogLoadOk, which this method sets from the query result.
        /// </summary>
        public void openLogStream(eLogSource source, string localFileName, string startDateTime, string endDateTime, string sourceFilter, string destinationFilter, string eventTypeFilter, string param1Filter, string param2Filter)
        {
            changeState(_States.STATE_LOADING);

            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += (o, args) =>
            {
                (o as BackgroundWorker).ReportProgress(25);
                BackgroundWorker worker = o as BackgroundWorker;
                setSource(source, localFileName);

                // The sleeps in this worker add about five seconds to every load, on top of the
                // interface's own response times.
                System.Threading.Thread.Sleep(1000);
                worker.ReportProgress(75);

                System.Threading.Thread.Sleep(3000);
                // mSysLogLoadOk takes the query result, so a missing subscriber, a timeout or a
                // non-ok reply all end in LOAD_KO.
                this.mSysLogLoadOk = doGenericQuery(startDateTime, endDateTime, sourceFilter, destinationFilter, eventTypeFilter, param1Filter, param2Filter);

                System.Threading.Thread.Sleep(1000);
                worker.ReportProgress(100);
            };
            bw.ProgressChanged += (o, args) =>
            {
                switch (args.ProgressPercentage)
                {
                    case 25:
                        if (frmLoading.getInstance() != null)
                        {
                            frmLoading.getInstance().setText(T.getText("STR_PROGRESS_EXTRACTING_LOGS"));
                        }
                        break;
                    case 75:
                        if (frmLoading.getInstance() != null)
                        {
                            frmLoading.getInstance().setText(T.getText("STR_QUERYING_DB"));
                        }
                        break;
                    case 100:
                        if (frmLoading.getInstance() != null)
                        {
                            frmLoading.getInstance().setText(T.getText("STR_PROGRESS_DONE"));
                        }
                        break;
                    default:
                        break;
                }
            };
            bw.RunWorkerCompleted += (o, args) =>
            {
                if ( args.Error == null && this.mSysLogLoadOk )
                {
                    changeState(_States.STATE_LOAD_OK);
                }
                else
                {
                    changeState(_States.STATE_LOAD_KO);
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Downloads into the path returned by Project.Instance.getLogFilePath().
        /// </summary>
        public void openRemoteLogStream()
        {
            downloadLogDB(Project.Instance.getLogFilePath());
        }

        /// <summary>
        /// Loads a local database with all seven query filters empty, which requests the whole log.
        /// </summary>
        public void openLocalLogStream(string fileName)
        {
            openLogStream(eLogSource.LocalDB, fileName, "", "", "", "", "", "", "");
        }

        /// <summary>
        /// No request is sent. Listeners get QUERY_START and then QUERY_RESULTS_READY, and read the
        /// rows already in _remoteCSVData.
        /// </summary>
        public void showAllLogs()
        {
            // no data loading queried
            changeState(_States.STATE_QUERY_START);
            changeState(_States.STATE_QUERY_RESULTS_READY);
        }

        /// <summary>
        /// Only the state changes; the loaded rows, MAC list and date range stay as they are.
        /// </summary>
        public void resetLogsUI()
        {
            // back to the ready state
            changeState(_States.STATE_READY);
        }


        #endregion ACTION_COMMANDS

        #region ACTIONS
        /// <summary>
        /// Runs once per model. It connects to UPTKManager's StdIntPublisher and routes
        /// notifications to _StdIntSubscriber_NewSubscriberMessage. It then registers for
        /// SYSTEM_LOG_STANDARD_INTERFACE notifications both through the wrapper and on the
        /// subscriber topic.
        /// </summary>
        private void checkAndSetSubscription()
        {
            if (_StdIntSubscriber == null)
            {
                _StdIntSubscriber = new PubSubSubscriber_StdInt();
                _StdIntSubscriber.setPublisher(UPTKManager.Instance.StdIntPublisher);
                _StdIntSubscriber.NewSubscriberMessage +=new PubSubSubscriber_StdInt.NewSubscriberMessageHandler(_StdIntSubscriber_NewSubscriberMessage);

                UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification("SYSTEM_LOG_STANDARD_INTERFACE");
                _StdIntSubscriber.subscribeToTopic("SYSTEM_LOG_STANDARD_INTERFACE");
            }
        }


        #region ACTION_COMMANDS

        /// <summary>
        /// Sends download-remote-db with the target file name and returns true only for an ok
        /// reply. _StdIntSubscriber must already exist, having been created by workOffline or a
        /// device enumeration.
        /// </summary>
        public bool downloadRemoteDB( String fName)
        {
            bool downloaded = false;
            IPSStandardMessage request = new IPSStandardMessage();
            request.component = "SYSTEM_LOG_STANDARD_INTERFACE";
            request.command = "download-remote-db";
            request.subCommand = "";
            request.parameter = fName;
            int reqId = request.SendCommand();

            IPSStandardMessage ret = new IPSStandardMessage();
            // Waits up to 120000 ms for the reply matching reqId. A null ret afterwards is treated
            // as a timeout, and a non-ok reply as eKO.
            _StdIntSubscriber.waitForStdIntResponse(reqId, 120000, ref ret);
            if (ret != null)
            {
                if (ret.response == "ok")
                {
                    downloaded = true;
                }
                else
                {
                    this.mServerResponse = eServerResponse.eKO;
                }
            }
            else
            {
                this.mServerResponse = eServerResponse.eTimeout;
            }
            return (downloaded);
        }

        /// <summary>
        /// Sends use-remote-server with an empty parameter, or load-local-db with the file path,
        /// then waits up to 5 s. Returns true only for an ok reply. Unlike downloadRemoteDB it
        /// leaves mServerResponse untouched.
        /// </summary>
        public bool setSource(eLogSource source, string localFilePath)
        {
            bool ret = false;
            IPSStandardMessage request = new IPSStandardMessage();
            request.component = "SYSTEM_LOG_STANDARD_INTERFACE";
            request.subCommand = "";
            if (source == eLogSource.RemoteServer)
            {
                request.command = "use-remote-server";
                request.parameter = "";
            }
            else
            {
                request.command = "load-local-db";
                request.parameter = localFilePath;
            }
            int reqId = request.SendCommand();


            IPSStandardMessage ret_msg = new IPSStandardMessage();
            _StdIntSubscriber.waitForStdIntResponse(reqId, 5000, ref ret_msg);
            if (ret_msg != null)
            {
                if (ret_msg.response == "ok")
                {
                    ret = true;
                }
            }

            return (ret);
        }

        /// <summary>
        /// Sends one xml query whose parameter joins the seven filters with '|', waits up to 60 s,
        /// and on an ok reply replaces the loaded rows from sData. Example: a start of "A" and an
        /// event type of "7", with the rest empty, gives "A||||7||". QUERY_START is always raised
        /// and QUERY_RESULTS_READY only on success, so a failed query leaves the state at
        /// QUERY_START.
        /// </summary>
        public Boolean doGenericQuery(string startDateTime, string endDateTime, string sourceFilter, string destinationFilter, string eventTypeFilter, string param1Filter, string param2Filter)
        {
            changeState(_States.STATE_QUERY_START);

            bool ret = false;
            // Without a subscriber nothing is sent and the method returns false.
            if (_StdIntSubscriber != null)
            {
                IPSStandardMessage request = new IPSStandardMessage();
                request.component = "SYSTEM_LOG_STANDARD_INTERFACE";
                request.command = "query";
                request.subCommand = "xml";
                request.parameter = startDateTime + '|' +
                                    endDateTime + '|' +
                                    sourceFilter + '|' +
                                    destinationFilter + '|' +
                                    eventTypeFilter + '|' +
                                    param1Filter + '|' +
                                    param2Filter;

                int reqId = request.SendCommand();


                IPSStandardMessage ret_msg = new IPSStandardMessage();
                _StdIntSubscriber.waitForStdIntResponse(reqId, 60000, ref ret_msg);
                if (ret_msg != null)
                {
                    if (ret_msg.response == "ok")
                    {
                        Logger.log("query RESPONSE_OK");
                        string remoteData = ret_msg.sData;
                        this.loadResults(remoteData);
                        ret = true;
                    }
                }

            }

            if (ret == true)
            {
                changeState(_States.STATE_QUERY_RESULTS_READY);
            }

            return ret;
        }

        /// <summary>
        /// Sends nothing and only raises the QUERY_START and QUERY_RESULTS_READY pair, so
        /// getLastQueryResults still returns the rows of the last load.
        /// </summary>
        public void doQueryDoorActivity(string startDateTime, string endDateTime, string mac, string doorType)
        {
            changeState(_States.STATE_QUERY_START);
            changeState(_States.STATE_QUERY_RESULTS_READY);
        }

        /// <summary>
        /// Like doQueryDoorActivity, only raises the two query states; its arguments are not read.
        /// </summary>
        public void doQueryKeyActivity(string startDateTime, string endDateTime, string keyFilter, string param1Filter)
        {
            changeState(_States.STATE_QUERY_START);
            changeState(_States.STATE_QUERY_RESULTS_READY);
        }

        #endregion ACTION_COMMANDS

        #region RESULTS

        /// <summary>
        /// Returns the stored array itself, not a copy; null before any load.
        /// </summary>
        public logDataRow[] getLastQueryResults()
        {
            return this._remoteCSVData;
        }

        /// <summary>
        /// Returns a new array on each call, so later loads do not change an array already handed
        /// out.
        /// </summary>
        public String[] getMACAddressList()
        {
            return this._macAddresses.ToArray();
        }

        /// <summary>
        /// Before any load this returns DateTime.MinValue, and getMinDateTime returns
        /// DateTime.MaxValue.
        /// </summary>
        public DateTime getMaxDateTime()
        {
            return _maxDateTime;
        }

        public DateTime getMinDateTime()
        {
            return _minDateTime;
        }

        /// <summary>
        /// Walks the loaded rows in stored order and keeps each row inside [StartDate, EndDate]
        /// that any enabled category accepts. A row matched by several categories is added once,
        /// since each add checks results.Contains, which uses reference equality because logDataRow
        /// does not override Equals. The counters restart even when nothing is loaded, and in that
        /// case null is returned.
        /// </summary>
        public logDataRow[] getFilteredQueryResults(queryFilter qf)
        {
            this.mCallActivityCounter = (qf.filterCalls) ? 0 : -1;
            this.mDoorActivityCounter = (qf.filterDoorActivity) ? 0 : -1;
            // The lift counter follows the other-messages flag, because the lift events belong to
            // that category.
            this.mLiftActivityCounter = (qf.filterOtherMessages) ? 0 : -1;

            if (this._remoteCSVData == null)
            {
                return null;
            }

            List<logDataRow> results = new List<logDataRow>();


            String callSource = qf.callsSourceTopologic;
            String callDest = qf.callsDestinationTopologic;
            // A topological code ending in "##" is cut to its first ten characters so that it
            // matches every code under that prefix. Example: "0102030405##" becomes "0102030405".
            if (qf.filterCalls && qf.reallyFilterCalls)
            {
                if (callSource.EndsWith("##"))
                {
                    callSource = callSource.Substring(0, 10);
                    Logger.log("Source is a node: " + callSource);
                }
                if (callDest.EndsWith("##"))
                {
                    callDest = callDest.Substring(0, 10);
                    Logger.log("Destination is a node: " + callDest);
                }
            }


            for( int i=0; i< this._remoteCSVData.Length; i++ )
            {
                logDataRow log = _remoteCSVData[i];

                if (log.eventDateTime >= qf.StartDate && log.eventDateTime <= qf.EndDate)
                {
                    if (qf.filterCalls && qf.eventTypesCalls.Contains(log.eventType))
                    {
                        if (qf.reallyFilterCalls)
                        {
                            // Advanced call filtering matches prefixes on the possibly truncated
                            // codes, and an empty side accepts any code. Only LOG_CALL_REQUEST
                            // rows increase the call counter, so an answer or end of the same call
                            // is not counted again.
                            if ((callSource == "" || log.source.topologic.StartsWith(callSource))
                                && (callDest == "" || log.destination.topologic.StartsWith(callDest))
                                && !results.Contains(log)
                                )
                            {
                                results.Add(log);
                                if (log.eventType == (int)eEventTypes.LOG_CALL_REQUEST)
                                    this.mCallActivityCounter++;
                            }
                        }
                        else
                        {
                            if (!results.Contains(log))
                            {
                                results.Add(log);
                                if (log.eventType == (int)eEventTypes.LOG_CALL_REQUEST)
                                {
                                    this.mCallActivityCounter++;
                                    Logger.log("Found call request " + i.ToString() + " " + log.eventDate + " " + log.description);
                                }
                            }
                        }
                    }
                    if (qf.filterDoorActivity && qf.eventTypesDoorActivity.Contains(log.eventType))
                    {
                        if (qf.reallyFilterDoorActivity)
                        {
                            // With advanced door filtering, param1 must start with "door" and the
                            // destination MAC must be a selected door, or param1 must start with
                            // "gate" and the MAC must be a selected gate. MACs are compared as
                            // exact strings.
                            if ((log.param1.StartsWith("door") && qf.doorActivityMACs.Contains(log.destination.mac)) )
                            {
                                if (!results.Contains(log))
                                {
                                    results.Add(log);
                                    if (log.eventType == (int)eEventTypes.LOG_DOOR_GATE_OPENING)
                                        this.mDoorActivityCounter++;
                                }
                            }
                            else
                            {
                                if (log.param1.StartsWith("gate") && qf.gateActivityMACs.Contains(log.destination.mac) )
                                {
                                    if (!results.Contains(log))
                                    {
                                        results.Add(log);
                                        if (log.eventType == (int)eEventTypes.LOG_DOOR_GATE_OPENING)
                                            this.mDoorActivityCounter++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!results.Contains(log))
                            {
                                results.Add(log);
                                if (log.eventType == (int)eEventTypes.LOG_DOOR_GATE_OPENING)
                                    this.mDoorActivityCounter++;
                            }
                        }
                    }
                    if (qf.filterUserActivity && qf.eventTypesUserActivity.Contains(log.eventType))
                    {
                        if (qf.reallyFilterUserActivity)
                        {
                            // The Id comes from param1 or param2 depending on the event code, as
                            // getUserFromParams decides. Rows with too few fields give Id "-1".
                            String idInLog = log.getUserFromParams().Id;
                            if (qf.userActivityIds.Contains(idInLog) && !results.Contains(log))
                            {
                                results.Add(log);
                            }
                        }
                        else
                        {
                            if (!results.Contains(log))
                            {
                                results.Add(log);
                            }
                        }
                    }

                    if (qf.filterDiagnostic && qf.eventTypesDiagnostic.Contains(log.eventType))
                    {
                        if (qf.reallyFilterDiagnostic)
                        {
                            // Diagnostic rows are matched on the source MAC, unlike door rows,
                            // which use the destination MAC.
                            if (qf.diagnosticMACs.Contains(log.source.mac) && !results.Contains(log))
                            {
                                results.Add(log);
                            }
                        }
                        else
                        {
                            if (!results.Contains(log))
                            {
                                results.Add(log);
                            }
                        }
                    }

                    if (qf.filterAlarms && qf.eventTypesAlarms.Contains(log.eventType))
                    {
                        if (qf.reallyFilterAlarms)
                        {
                            // Compares the eAlarmType code from getAlarmType with the alarmInfo
                            // codes chosen in FilterAlarms.
                            int alarmType = log.getAlarmType();
                            if (qf.alarmTypes.Contains(alarmType) && !results.Contains(log))
                            {
                                results.Add(log);
                            }
                        }
                        else
                        {
                            if (!results.Contains(log))
                            {
                                results.Add(log);
                            }
                        }
                    }
                    if (qf.filterOtherMessages && qf.eventTypesOther.Contains(log.eventType))
                    {
                        if (qf.reallyFilterOtherMessages)
                        {
                            // For other messages the selection is already the event list, so the
                            // advanced branch accepts the same rows as the basic one.
                            if (qf.eventTypesOther.Contains(log.eventType) && !results.Contains(log))
                            {
                                results.Add(log);
                                if (log.eventType == (int)eEventTypes.LOG_LIFT_ACTIVATION)
                                    this.mLiftActivityCounter++;
                            }
                        }
                        else
                        {
                            if (!results.Contains(log))
                            {
                                results.Add(log);
                                if (log.eventType == (int)eEventTypes.LOG_LIFT_ACTIVATION)
                                    this.mLiftActivityCounter++;
                            }
                        }
                    }
                }
                
            }


            // The returned rows keep the order of _remoteCSVData.
            return results.ToArray();
        }

        /// <summary>
        /// Returns names only, in the dictionary's enumeration order; the codes are dropped.
        /// </summary>
        internal string[] getUPTKDevices()
        {
            string[] devArr = new string[this.UPTKDevices.Count];

            int i = 0;
            foreach (var keyVal in UPTKDevices)
            {
                devArr[i++] = keyVal.Value;
            }

            return devArr;
        }
        /// <summary>
        /// Returns a new array holding the shared logInfo objects.
        /// </summary>
        internal logInfo[] getLogEventTypes()
        {
            return LogEventTypes.Values.ToArray();
        }

        #endregion RESULTS

        /// <summary>
        /// Handles notifications for the log component. "Results" carries XML in data, decoded with
        /// Encoding.Default and loaded like a query reply. "db-downloaded-successfully" sets eOK,
        /// which ends the wait in downloadLogDB, and informs Project.Instance. Other commands are
        /// only logged.
        /// </summary>
        private void _StdIntSubscriber_NewSubscriberMessage(object sender, IPSStandardMessage newmsg)
        {
            Logger.log(newmsg.ToString());
            if (newmsg.component == "SYSTEM_LOG_STANDARD_INTERFACE")
            {
                if (newmsg.command == "Results")
                {
                    var data = System.Text.Encoding.Default.GetString(newmsg.data);
                    this.loadResults(data);
                    // loadResults assigned _remoteCSVData just before this line, so it is non-null
                    // here.
                    Logger.log("SysLogModel received data: " + this._remoteCSVData.Length.ToString() + "rows");
                }
                else if (newmsg.command == "db-downloaded-successfully")
                {
                    mServerResponse = eServerResponse.eOK;
                    Project.Instance.onSystemLogsDownloaded();
                    Logger.log("SysLogModel received database");
                }
            }
        }

        /// <summary>
        /// Every change is logged, stored and announced. ChangedStatus fires even when the new
        /// state equals the old one.
        /// </summary>
        private void changeState(_States newstate)
        {
            Logger.log("SysLogModel new state:" + newstate.ToString());
            this._State = newstate;
            this.OnChangedStatus();
        }

        /// <summary>
        /// Replaces the rows and the MAC list with the contents of the XML, one logDataRow per
        /// LogRecord element at any depth under the root. If LoadXml or a row constructor throws,
        /// _remoteCSVData keeps the previous rows, but the MAC list may already be partly rebuilt.
        /// </summary>
        private void loadResults(String remoteData)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(remoteData);

            this._macAddresses.Clear();
            List<logDataRow> csvArr = new List<logDataRow>();
            foreach (XmlNode node in doc.DocumentElement.GetElementsByTagName("LogRecord"))
            {
                logDataRow ldr = new logDataRow(node);

                if (ldr.source.mac != "" && !_macAddresses.Contains(ldr.source.mac))
                {
                    this._macAddresses.Add(ldr.source.mac);
                }
                if (ldr.destination.mac != "" && !_macAddresses.Contains(ldr.destination.mac))
                {
                    this._macAddresses.Add(ldr.destination.mac);
                }

                if (ldr.eventDateTime < _minDateTime)
                    _minDateTime = ldr.eventDateTime;
                if (ldr.eventDateTime > _maxDateTime)
                    _maxDateTime = ldr.eventDateTime;

                // Insert(0, ...) reverses document order, so the last LogRecord becomes element 0.
                csvArr.Insert(0, ldr);
            }
            this._remoteCSVData = csvArr.ToArray();

            // When no row has ever set them, max becomes the current time and min a week earlier,
            // giving a seven-day default range.
            if (_maxDateTime == DateTime.MinValue)
                _maxDateTime = DateTime.Now;
            if (_minDateTime == DateTime.MaxValue)
                _minDateTime = _maxDateTime.Subtract(new TimeSpan(7, 0, 0, 0)); //1 week
        }

        /// <summary>
        /// Reports READY without sending anything or touching loaded data.
        /// </summary>
        public void start()
        {
            changeState(_States.STATE_READY);
        }
        #endregion ACTIONS
        /// <summary>
        /// Positions of the six fields of a log row: date, source, destination, event type, param1,
        /// param2.
        /// </summary>
        public const int ROW_EVENT_DATE = 0;
        public const int ROW_SOURCE = 1;
        public const int ROW_DESTINATION = 2;
        public const int ROW_EVENT_TYPE = 3;
        public const int ROW_PARAM1 = 4;
        public const int ROW_PARAM2 = 5;

        /// <summary>
        /// Field positions inside an agent record, matching the order logAgent(string) reads: MAC
        /// 0, name 1, topologic 2, device type 3.
        /// </summary>
        public const int SRCDEST_MAC = 0;
        public const int SRCDEST_NAME = 1;
        public const int SRCDEST_TOPO = 2;
        public const int SRCDEST_DEVTYPE = 3;

        /// <summary>
        /// Shared by the download worker, downloadRemoteDB and the notification handler; eNA means
        /// no outcome yet.
        /// </summary>
        private eServerResponse mServerResponse = eServerResponse.eNA;
        private enum eServerResponse
        {
            eNA,
            eOK,
            eKO,
            eTimeout
        };

    }
}
