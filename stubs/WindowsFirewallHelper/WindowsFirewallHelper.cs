// Stand-in for the NuGet package WindowsFirewallHelper, which is not served here. Only the members
// DorroVan's App.SetFirewallRules calls, written over the Windows Firewall COM API (HNetCfg.FwPolicy2,
// HNetCfg.FWRule) as the package does on Windows. Where Windows has no such API,
// FirewallManager.Instance throws PlatformNotSupportedException; under Mono GetTypeFromProgID itself
// throws NotImplementedException.
using System;
using System.Collections;
using System.Collections.Generic;

namespace WindowsFirewallHelper
{
    /// <summary>
    /// Values of NET_FW_PROFILE_TYPE2.
    /// </summary>
    [Flags]
    public enum FirewallProfiles
    {
        Domain = 1,
        Private = 2,
        Public = 4
    }

    /// <summary>
    /// Values of NET_FW_ACTION.
    /// </summary>
    public enum FirewallAction
    {
        Block = 0,
        Allow = 1
    }

    /// <summary>
    /// Values of NET_FW_RULE_DIRECTION.
    /// </summary>
    public enum FirewallDirection
    {
        Inbound = 1,
        Outbound = 2
    }

    public interface IFirewallRule
    {
        string Name { get; }
        FirewallDirection Direction { get; set; }
    }

    public interface IFirewall
    {
        ICollection<IFirewallRule> Rules { get; }
        IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename);
    }

    public static class FirewallManager
    {
        private static IFirewall m_instance;

        public static IFirewall Instance
        {
            get
            {
                if (m_instance == null)
                {
                    Type policyType = Type.GetTypeFromProgID("HNetCfg.FwPolicy2", false);
                    if (policyType == null)
                    {
                        // Only the FwPolicy2 API is tried here. The package also wraps the older
                        // firewall API of earlier Windows versions, which this stub never falls
                        // back to.
                        throw new PlatformNotSupportedException("Windows Firewall API (HNetCfg.FwPolicy2) is not available");
                    }
                    m_instance = new FirewallWAS(Activator.CreateInstance(policyType));
                }
                return m_instance;
            }
        }
    }

    internal class FirewallWAS : IFirewall
    {
        private readonly dynamic m_policy;

        internal FirewallWAS(object policy)
        {
            m_policy = policy;
        }

        public ICollection<IFirewallRule> Rules
        {
            get { return new FirewallRules(m_policy.Rules); }
        }

        public IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename)
        {
            dynamic rule = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule", true));
            rule.Name = name;
            rule.ApplicationName = filename;
            rule.Action = (int)action;
            rule.Profiles = (int)profiles;
            rule.Enabled = true;
            return new FirewallRule(rule);
        }
    }

    internal class FirewallRule : IFirewallRule
    {
        internal dynamic ComRule { get; private set; }

        internal FirewallRule(object comRule)
        {
            ComRule = comRule;
        }

        public string Name
        {
            get { return (string)ComRule.Name; }
        }

        public FirewallDirection Direction
        {
            get { return (FirewallDirection)(int)ComRule.Direction; }
            set { ComRule.Direction = (int)value; }
        }
    }

    /// <summary>
    /// Live view of INetFwRules: enumeration, Add and Remove act on the system rules.
    /// </summary>
    internal class FirewallRules : ICollection<IFirewallRule>
    {
        private readonly dynamic m_rules;

        internal FirewallRules(object rules)
        {
            m_rules = rules;
        }

        public int Count
        {
            get { return (int)m_rules.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(IFirewallRule item)
        {
            m_rules.Add(((FirewallRule)item).ComRule);
        }

        /// <summary>
        /// INetFwRules removes by name, so every rule with this name goes.
        /// </summary>
        public bool Remove(IFirewallRule item)
        {
            bool found = Contains(item);
            if (found)
            {
                m_rules.Remove(item.Name);
            }
            return found;
        }

        public bool Contains(IFirewallRule item)
        {
            foreach (IFirewallRule rule in this)
            {
                if (rule.Name == item.Name)
                    return true;
            }
            return false;
        }

        public void Clear()
        {
            foreach (IFirewallRule rule in new List<IFirewallRule>(this))
            {
                m_rules.Remove(rule.Name);
            }
        }

        public void CopyTo(IFirewallRule[] array, int arrayIndex)
        {
            foreach (IFirewallRule rule in this)
            {
                array[arrayIndex++] = rule;
            }
        }

        public IEnumerator<IFirewallRule> GetEnumerator()
        {
            foreach (object rule in (IEnumerable)m_rules)
            {
                yield return new FirewallRule(rule);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
