using System;
using System.Collections.Generic;
using System.Linq;
using SelroVia;
using static UPTK_Extension.UPTK_Extension_Wrapper;

namespace DorroVan
{
    /// <summary>
    /// The UPTK standard-interface bus of the updater. One instance registers the native callback
    /// (InitStandardInterface) and routes each received message to the enabled subscriptions whose
    /// component, command and sub-command match (an empty command or sub-command matches any).
    /// Handlers run on the thread the library calls back on. The static Send_ methods send the
    /// requests whose answers come back as notifications.
    /// </summary>
    public class StandardInterface : IDisposable
    {
        public const string FUP_COMPONENT = "FUP_SRV_STD_INT";
        public const string FUP_COMMAND = "CMD_UPGRADE";
        public const string TRACE_COMPONENT = "UPTK_HANDLER_STD_INT";
        public const string TRACE_COMMAND = "SUB_IPSTRACE";

        private class Subscription
        {
            public Action<IPSStandardMessage> Handler;
            public bool Enabled;
            public string Component;
            public string Command;
            public string SubCommand;
        }

        private static readonly object m_instanceLock = new object();
        private static StandardInterface m_instance;

        private readonly object m_lock = new object();
        private readonly Dictionary<string, Subscription> m_subscriptions = new Dictionary<string, Subscription>();
        private readonly HashSet<string> m_components = new HashSet<string>();
        private readonly pfnStdIntReceiveData m_callback;
        private int m_lastKey = 0;

        private StandardInterface()
        {
            // The delegate is kept in a field so it stays reachable while the library may call it.
            m_callback = OnReceiveData;
            InitStandardInterface(m_callback);
        }

        public static StandardInterface getInstance()
        {
            lock (m_instanceLock)
            {
                if (m_instance == null)
                {
                    m_instance = new StandardInterface();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Returns the key that SetEnableNotification takes. The library is asked once per
        /// component to notify its messages.
        /// </summary>
        public string Subscribe(Action<IPSStandardMessage> handler, bool enabled, string component, string command, string subCommand)
        {
            lock (m_lock)
            {
                string key = component + "/" + command + "/" + subCommand + "#" + (++m_lastKey).ToString();
                m_subscriptions[key] = new Subscription
                {
                    Handler = handler,
                    Enabled = enabled,
                    Component = component,
                    Command = command ?? string.Empty,
                    SubCommand = subCommand ?? string.Empty
                };
                if (m_components.Add(component))
                {
                    SubscribeStandardInterfaceNotification(component);
                }
                return key;
            }
        }

        /// <summary>
        /// An unknown key (e.g. an empty one, before Subscribe) is ignored.
        /// </summary>
        public void SetEnableNotification(string key, bool enabled)
        {
            lock (m_lock)
            {
                if (key != null && m_subscriptions.TryGetValue(key, out Subscription s))
                {
                    s.Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Delivers msg to every enabled matching subscription; a failing handler is logged and
        /// does not stop the others.
        /// </summary>
        internal void Route(IPSStandardMessage msg)
        {
            List<Subscription> targets;
            lock (m_lock)
            {
                targets = m_subscriptions.Values.Where(s => s.Enabled
                    && s.Component == msg.component
                    && (s.Command.Length == 0 || s.Command == msg.command)
                    && (s.SubCommand.Length == 0 || s.SubCommand == msg.subCommand)).ToList();
            }
            foreach (Subscription s in targets)
            {
                try
                {
                    s.Handler(msg);
                }
                catch (Exception ex)
                {
                    Utils.LogException(ex);
                }
            }
        }

        private void OnReceiveData(int nMessageType, int nIdMessage, string sComponent, string sCommand, string sSubCommand, string sParams,
                                   string sData, int nLenData, string sEvtResponse, string sResponse, string sRegister0, string sRegister1)
        {
            IPSStandardMessage msg = new IPSStandardMessage();
            msg.messageType = nMessageType;
            msg.idMessage = nIdMessage;
            msg.component = sComponent ?? string.Empty;
            msg.command = sCommand ?? string.Empty;
            msg.subCommand = sSubCommand ?? string.Empty;
            msg.parameter = sParams ?? string.Empty;
            msg.sData = sData ?? string.Empty;
            msg.dataLen = nLenData;
            msg.evtResponse = sEvtResponse;
            msg.response = sResponse;
            msg.register[0] = sRegister0;
            msg.register[1] = sRegister1;
            Route(msg);
        }

        /// <summary>
        /// Drops every subscription and releases the native callback; the next getInstance starts
        /// a new bus.
        /// </summary>
        public void Dispose()
        {
            lock (m_instanceLock)
            {
                lock (m_lock)
                {
                    m_subscriptions.Clear();
                    m_components.Clear();
                }
                if (m_instance == this)
                {
                    CloseStandardInterface(m_callback);
                    m_instance = null;
                }
            }
        }

        #region Requests
        private static bool Send(string component, string command, string subCommand, params string[] parameters)
        {
            IPSStandardMessage msg = new IPSStandardMessage
            {
                component = component,
                command = command,
                subCommand = subCommand,
                parameter = string.Join("|", parameters)
            };
            int result = msg.SendCommand();
            if (result < 0)
            {
                Utils.LogV("Standard interface request " + command + "/" + subCommand + " failed: " + result.ToString());
            }
            return result >= 0;
        }

        /// <summary>
        /// Answered by the FUP_SRV_CARRIER_EVENT/DIRECTOR_INFO notification.
        /// </summary>
        public static bool Send_CMD_UPGRADE_GET_DIRECTOR_INFO()
        {
            return Send(FUP_COMPONENT, FUP_COMMAND, "GET_DIRECTOR_INFO");
        }

        /// <summary>
        /// Answered by the FUP_SRV_CARRIER_EVENT/MUP_INFO notification.
        /// </summary>
        public static bool Send_CMD_UPGRADE_GET_MUP_INFO()
        {
            return Send(FUP_COMPONENT, FUP_COMMAND, "GET_MUP_INFO");
        }

        /// <summary>
        /// mac "*" asks for every device. Answered by FUP_SRV_CARRIER_EVENT/DEV_STATUS notifications.
        /// </summary>
        public static bool Send_CMD_UPGRADE_ASK_DEV_STATUS(string mac)
        {
            return Send(FUP_COMPONENT, FUP_COMMAND, "ASK_DEV_STATUS", mac);
        }

        /// <summary>
        /// Starts (level &gt; 0) or stops (0, 0) the UPTK IPS trace into logFile.
        /// </summary>
        public static bool Send_SUB_IPSTRACE_INIT(int level, int mask, string logFile)
        {
            return Send(TRACE_COMPONENT, TRACE_COMMAND, "INIT", level.ToString(), mask.ToString(), logFile);
        }

        public static bool Send_SUB_IPSTRACE_ENABLE(int clientId, string module, int level)
        {
            return Send(TRACE_COMPONENT, TRACE_COMMAND, "ENABLE", clientId.ToString(), module, level.ToString());
        }
        #endregion
    }
}
