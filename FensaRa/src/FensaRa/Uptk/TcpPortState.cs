namespace FensaRa.Uptk
{
    /// <summary>
    /// Represents a used port on Windows.
    /// </summary>
    public class TcpPortState
    {
        /// <summary>
        /// A wrapper for MIB_TCP_STATE Win32 constants.
        /// </summary>
        public enum MIB_TCP_STATE_Wrapper : int
        {
            /// <summary>
            /// Values 1 to 12 match the Win32 MIB_TCP_STATE numbering, so raw states from the OS
            /// map directly.
            /// </summary>
            MIB_TCP_STATE_CLOSED = 1,

            MIB_TCP_STATE_LISTEN = 2,

            MIB_TCP_STATE_SYN_SENT = 3,

            MIB_TCP_STATE_SYN_RCVD = 4,

            MIB_TCP_STATE_ESTAB = 5,

            /// <summary>
            /// RFC 793: closing or awaiting ACK.
            /// </summary>
            MIB_TCP_STATE_FIN_WAIT1 = 6,

            /// <summary>
            /// RFC 793: closing from FIN_WAIT(?).
            /// Might also indicate a listening socket using <see cref="System.Net.Sockets.TcpListener.ExclusiveAddressUse"/> & <see cref="System.Net.Sockets.Socket.Close()"/>.
            /// </summary>
            MIB_TCP_STATE_FIN_WAIT2 = 7,

            /// <summary>
            /// RFC 793: waiting for the closing from the application layer.
            /// </summary>
            MIB_TCP_STATE_CLOSE_WAIT = 8,

            /// <summary>
            /// RFC 793: Both client & server agreed to the closing FIN
            /// </summary>
            MIB_TCP_STATE_CLOSING = 9,

            /// <summary>
            /// RFC 793: waiting for transmission of remote connection termination request (FIN)
            /// acknowledgment, which previously sent out
            /// </summary>
            MIB_TCP_STATE_LAST_ACK = 10,

            /// <summary>
            /// RFC 793: waiting for enough time to pass to ensure the remote TCP received the acknowledgment of its connection termination
            /// request, and to avoid new connections
            /// on the port pair.
            /// </summary>
            MIB_TCP_STATE_TIME_WAIT = 11,

            MIB_TCP_STATE_DELETE_TCB = 12,

            /// <summary>
            /// UNPTK internal value: customization to identify something wrong
            /// </summary>
            MIB_TCP_STATE_UNKNOWN = 100,
        }

        /// <summary>
        /// The raw value is kept as received. State interprets it on each read.
        /// </summary>
        readonly uint uint32State;

        /// <summary>
        /// Opened port
        /// </summary>
        public uint Port { get; }

        /// <summary>
        /// Returns PID of the process that owns this state or zero if the information can not be obtained
        /// </summary>
        public uint AssociatedPID { get; private set; }

        /// <summary>
        /// Returns specific state of the port or UNKNOWN.
        /// </summary>
        public MIB_TCP_STATE_Wrapper State
        {
            get
            {
                // Any raw value outside 1 to 12 becomes UNKNOWN, for example 0, 13, or 100 itself.
                switch (uint32State)
                {
                    case 1:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_CLOSED;
                    case 2:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_LISTEN;
                    case 3:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_SYN_SENT;
                    case 4:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_SYN_RCVD;
                    case 5:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_ESTAB;
                    case 6:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_FIN_WAIT1;
                    case 7:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_FIN_WAIT2;
                    case 8:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_CLOSE_WAIT;
                    case 9:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_CLOSING;
                    case 10:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_LAST_ACK;
                    case 11:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_TIME_WAIT;
                    case 12:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_DELETE_TCB;
                    default:
                        return MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Returns true if, and only if, the new process can do bind operation on this port, but not now.
        /// </summary>
        public bool TryLater
        {
            get
            {
                var s = State;
                return s == MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_FIN_WAIT1
                    || s == MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_FIN_WAIT2
                    || s == MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_CLOSING
                    || s == MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_LAST_ACK
                    || s == MIB_TCP_STATE_Wrapper.MIB_TCP_STATE_TIME_WAIT;
            }
        }

        public TcpPortState(uint port, uint state, uint pid)
        {
            Port = port;
            uint32State = state;
            AssociatedPID = pid;
        }

        /// <summary>
        /// Returns a deep copy of <paramref name="src"/>
        /// </summary>
        /// <param name="src"></param>
        public TcpPortState(TcpPortState src)
        {
            // Copies Port, the raw state and the PID.
            Port = src.Port;
            uint32State = src.uint32State;
            AssociatedPID = src.AssociatedPID;
        }

        public override string ToString()
        {
            return Port.ToString() ?? "";
        }

        public override bool Equals(object o)
        {
            var p = o as TcpPortState;
            // This compares the raw state, not State. Raw 0 and raw 13 both read as UNKNOWN but
            // are not equal.
            return !(p is null) && Port == p.Port && uint32State == p.uint32State && AssociatedPID == p.AssociatedPID;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal objects hash alike.
            return ((17 * 23 + Port.GetHashCode()) * 23 + uint32State.GetHashCode()) * 23 + AssociatedPID.GetHashCode();
        }
    }
}
