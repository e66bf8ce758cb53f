using System;
using System.Collections.Generic;
using System.Linq;

namespace FensaRa.Uptk
{
    /// <summary>
    /// Sorts TCP port entries into three disjoint groups by state. Every getter hands out new
    /// TcpPortState objects, so callers never hold the internal lists or their entries.
    /// </summary>
    public class PortsUseReport
    {
        readonly List<TcpPortState> unavailable;
        readonly List<TcpPortState> temporarilyUnavailable;
        readonly List<TcpPortState> timeWaitPorts;

        public const int UNAVAILABLE = 0x1;
        public const int IN_TIME_WAIT = 0x2;
        public const int TEMPORARY_UNAVAILABLE = 0x4;

        /// <summary>
        /// 0x1 | 0x4 = 0x5. Time-wait ports are left out.
        /// </summary>
        public const int PORTS_CAUSING_PROBLEMS = UNAVAILABLE | TEMPORARY_UNAVAILABLE;
        /// <summary>
        /// 0x7, all three groups.
        /// </summary>
        public const int ALL = PORTS_CAUSING_PROBLEMS | IN_TIME_WAIT;

        /// <summary>
        /// Returns a copy of all ports.
        /// </summary>
        public List<TcpPortState> Ports
        {
            get
            {
                List<TcpPortState> ret = new List<TcpPortState>();
                // The order follows the groups, not the port numbers. Use ListPort(ALL) for a
                // sorted list.
                unavailable.ForEach(x => ret.Add(new TcpPortState(x)));
                temporarilyUnavailable.ForEach(x => ret.Add(new TcpPortState(x)));
                timeWaitPorts.ForEach(x => ret.Add(new TcpPortState(x)));
                return ret;
            }
        }

        /// <summary>
        /// Returns a copy of all ports that are temporarily unavailable.
        /// </summary>
        public List<TcpPortState> TemporarilyUnavailable
        {
            get
            {
                List<TcpPortState> ret = new List<TcpPortState>();
                temporarilyUnavailable.ForEach(x => ret.Add(new TcpPortState(x)));
                return ret;
            }
        }

        /// <summary>
        /// Returns a copy of all really unavailable ports.
        /// </summary>
        public List<TcpPortState> UnavailablePorts
        {
            get
            {
                List<TcpPortState> ret = new List<TcpPortState>();
                unavailable.ForEach(x => ret.Add(new TcpPortState(x)));
                return ret;
            }
        }

        /// <summary>
        /// Returns a copy of all time_wait ports.
        /// </summary>
        public List<TcpPortState> TimeWaitPorts
        {
            get
            {
                List<TcpPortState> ret = new List<TcpPortState>();
                timeWaitPorts.ForEach(x => ret.Add(new TcpPortState(x)));
                return ret;
            }
        }

        /// <summary>
        /// Constructs an empty report.
        /// </summary>
        public PortsUseReport()
        {
            unavailable = new List<TcpPortState>();
            temporarilyUnavailable = new List<TcpPortState>();
            timeWaitPorts = new List<TcpPortState>();
        }

        /// <summary>
        /// Constructs a new object out of given ports, states and processes.
        /// ports, ports_pid and ports_state MUST have same number of cells.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public PortsUseReport(uint[] ports, uint[] ports_pid, uint[] ports_state)
        {
            unavailable = new List<TcpPortState>();
            temporarilyUnavailable = new List<TcpPortState>();
            timeWaitPorts = new List<TcpPortState>();

            // With all three arrays null the report stays empty.
            if (ports != null || ports_pid != null || ports_state != null)
            {
                // The arrays are parallel: index i of each describes the same port. Differing
                // lengths throw ArgumentException.
                if (ports.Length != ports_pid.Length ||
                    ports_pid.Length != ports_state.Length)
                    throw new ArgumentException();

                for (int i = 0; i < ports.Length; ++i)
                {
                    var s = new TcpPortState(ports[i], ports_state[i], ports_pid[i]);
                    // State never returns a value outside the enum, so each entry lands in exactly
                    // one list. A new enum member must be added to one of these cases, or its
                    // ports are dropped.
                    switch (s.State)
                    {
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_TIME_WAIT:
                            timeWaitPorts.Add(s);
                            break;
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_CLOSE_WAIT:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_CLOSING:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_FIN_WAIT1:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_FIN_WAIT2:
                            temporarilyUnavailable.Add(s);
                            break;
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_CLOSED:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_DELETE_TCB:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_ESTAB:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_LAST_ACK:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_LISTEN:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_SYN_RCVD:
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_SYN_SENT:
                        // Raw states the getter does not recognise map to UNKNOWN and are treated
                        // as really unavailable.
                        case TcpPortState.MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_UNKNOWN:
                            unavailable.Add(s);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy of all ports based on given filter.
        /// filter can be made by adding
        /// <see cref="UNAVAILABLE"/>, <see cref="IN_TIME_WAIT"/>, <see cref="TEMPORARY_UNAVAILABLE"/>
        /// or some of the predefined filters:
        /// <see cref="PORTS_CAUSING_PROBLEMS"/>, <see cref="ALL"/>
        /// </summary>
        public List<TcpPortState> ListPort(int filter)
        {
            List<TcpPortState> ret = new List<TcpPortState>();
            if ((filter & UNAVAILABLE) != 0)
                unavailable.ForEach(x => ret.Add(new TcpPortState(x)));
            if ((filter & IN_TIME_WAIT) != 0)
                timeWaitPorts.ForEach(x => ret.Add(new TcpPortState(x)));
            if ((filter & TEMPORARY_UNAVAILABLE) != 0)
                temporarilyUnavailable.ForEach(x => ret.Add(new TcpPortState(x)));
            // OrderBy is stable, so entries with the same port keep the group order of the checks
            // above.
            return ret.OrderBy(p => p.Port).ToList();
        }

        /// <summary>
        /// Returns true if, and only if, the list of unavailable ports is empty, and temporarilyUnavailable is not.
        /// </summary>
        public bool HasOnlyTemporarilyUnavailablePorts()
        {
            // Time-wait ports do not affect the result.
            return unavailable.Count == 0 && temporarilyUnavailable.Count > 0;
        }

        /// <summary>
        /// Returns true if, and only if, the list of unavailable ports is not empty.
        /// </summary>
        public bool HasUnavailablePorts()
        {
            return unavailable.Count > 0;
        }

        /// <summary>
        /// Time-wait ports are reported separately and never count as unavailable.
        /// </summary>
        public bool HasTimeWaitPorts()
        {
            return timeWaitPorts.Count > 0;
        }
    }
}
