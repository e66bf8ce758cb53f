/*
 * Obtains the system date and time, either from a remote server through the diagnostic model or
 * locally through a standard-interface publish/subscribe channel, and tracks each request as a
 * timed operation. startRxDateTime starts a request. The reply arrives later at
 * ModelDiagnostic_DateTimeReceived or _StdIntSubscriber_NewSubscriberMessage, which store
 * SystemTime and raise DateReceived. The flags _RxDateTime and _RxDateTimeSilent are set when the
 * request is made and decide whether a reply also completes a visible operation with progress and
 * status events. A one-second timer advances Progress and ends a visible request with an error
 * after TIMEOUT_WAIT_RX_DATETIME ticks, while sendSetDateCommand uses the same channel to push a
 * set-date command.
 */
#region

using System;
using System.Windows.Forms;
using IITShared;
using UPTK_Extension;
using static UPTK_Extension.UPTK_Extension_Wrapper;
using FensaRa.Uptk;
using USharpShared;
using UtilityClass;

#endregion

namespace BrinoRex
{
    public class DateTimeModel : IDisposable
    {
        /// <summary>
        /// Holds one received time reading: the UTC and local DateTime values plus the epoch count,
        /// exactly as the caller supplies them.
        /// </summary>
        public class SystemDateTime
        {
            public DateTime Utc;
            public DateTime Local;
            public long Epoch;
            public SystemDateTime(DateTime utc, DateTime local, long epoch)
            {
                try
                {
                    Utc = utc;
                    Local = local;
                    Epoch = epoch;
                }
                catch
                {
                    Epoch = 0;
                }
            }
        }

        /// <summary>
        /// silentMode carries the value of _RxDateTimeSilent when the reply arrives, so listeners
        /// can tell a request started with silentMode true from a visible one.
        /// </summary>
        public delegate void DateReceivedHandler(object sender, DateTime utcdate, DateTime localdate, long epoch, bool silentMode);
        public event DateReceivedHandler DateReceived;
        protected virtual void OnDateReceived(DateTime utcdate, DateTime localdate, long epoch, bool silentMode)
        {
            if (DateReceived != null)
                DateReceived(this, utcdate, localdate, epoch, silentMode);
        }

        /// <summary>
        /// Raised when a request is accepted, when a visible request completes and when it times
        /// out; listeners read RxDateTime and OperationCompletedWithError afterwards.
        /// </summary>
        public event EventHandler ChangedStatus;
        protected virtual void OnChangedStatus()
        {
            if (ChangedStatus != null)
                ChangedStatus(this, new EventArgs());
        }

        /// <summary>
        /// Raised on every timer tick and once when a reply completes a visible request, always
        /// after Progress has been updated.
        /// </summary>
        public event EventHandler OperationProgress;
        protected virtual void OnOperationProgress()
        {
            if (OperationProgress != null)
                OperationProgress(this, new EventArgs());
        }

        private const string CONFIG_STDINT_COMPONENT = "DATETIME_SYNC_STANDARD_INTERFACE";
        /// <summary>
        /// Timeout counted in timer ticks: with the 1000 ms interval set in the constructor, 300
        /// ticks is about five minutes. It is also the upper end of Progress.
        /// </summary>
        private const int TIMEOUT_WAIT_RX_DATETIME = 300;
        PubSubSubscriber_StdInt _StdIntSubscriber;
        Timer _tmrOperation;

        /// <summary>
        /// True while a visible request is pending; cleared by a reply or by the timeout.
        /// </summary>
        bool _RxDateTime;
        /// <summary>
        /// Set by a silent request and cleared by the next reply, unless a visible request is also
        /// pending, in which case it stays set.
        /// </summary>
        bool _RxDateTimeSilent;
        bool _OperationCompletedWithError;
        int _Progress;
        SystemDateTime _SystemTime;

        public bool RxDateTime { get { return _RxDateTime; } }
        public bool OperationCompletedWithError { get { return _OperationCompletedWithError; } }
        public int Progress { get { return _Progress; } }
        public int ProgressMaxValue { get { return TIMEOUT_WAIT_RX_DATETIME; } }
        public SystemDateTime SystemTime { get { return _SystemTime; } }

        public DateTimeModel()
        {
            Logger.log("CTOR");

            // The timer starts disabled; startRxDateTime enables it only for visible requests.
            _tmrOperation = new Timer();
            _tmrOperation.Interval = 1000;
            _tmrOperation.Tick += _tmrOperation_Tick;

        }

        public void init()
        {
        }

        public void Dispose()
        {
            Logger.log("DateTime Model disposed.");
            if (_StdIntSubscriber != null)
            {
                _StdIntSubscriber.Dispose();
            }
        }

        /// <summary>
        /// A silent request: a reply still updates SystemTime and raises DateReceived, but no
        /// timer, progress or completion status is involved.
        /// </summary>
        public void requestInitialDateTime()
        {
            startRxDateTime(true);
        }

        /// <summary>
        /// The subscriber is created on first use and reused afterwards; the message handler is
        /// attached before subscribing to the component's notifications and topic.
        /// </summary>
        private void checkAndSetSubscription()
        {
            if (_StdIntSubscriber == null)
            {
                _StdIntSubscriber = new PubSubSubscriber_StdInt();
                _StdIntSubscriber.setPublisher(UPTKManager.Instance.StdIntPublisher);
                _StdIntSubscriber.NewSubscriberMessage += _StdIntSubscriber_NewSubscriberMessage;
                UPTK_Extension_Wrapper.SubscribeStandardInterfaceNotification(CONFIG_STDINT_COMPONENT);
                _StdIntSubscriber.subscribeToTopic(CONFIG_STDINT_COMPONENT);
            }
        }

        /// <summary>
        /// Returns true only when the request was accepted. In remote mode that means
        /// StdIntGetDateTime succeeded; locally it means the receive capability was enabled and
        /// AUTOMATIC_DATE_APPLY was answered with RESPONSE_OK. On false no flag changes and
        /// ChangedStatus is not raised.
        /// </summary>
        public bool startRxDateTime(bool silentMode = false)
        {
            bool functionReturn = false;
            if (Projects.Project.Instance.getProjectSettigs().isRemote)
            {
                NorviDorServerInfo mosu = Models.Instance.ModelDiagnostic.ServerInfo;
                if (mosu != null)
                {
                    Logger.log("Requesting date and time to remote NorviDor Server");
                    if (Models.Instance.ModelDiagnostic.StdIntGetDateTime(mosu.mac))
                    {
                        Logger.log("Requesting date and time to remote NorviDor Server, waiting for response...");
                        // Removing the handler before adding it keeps a single attachment when
                        // requests are repeated.
                        Models.Instance.ModelDiagnostic.DateTimeReceived -= this.ModelDiagnostic_DateTimeReceived;
                        Models.Instance.ModelDiagnostic.DateTimeReceived += this.ModelDiagnostic_DateTimeReceived;
                        functionReturn = true;
                        // A silent request only marks the coming reply as silent. A visible one
                        // resets the error flag and progress and starts the timeout timer.
                        if (silentMode)
                            _RxDateTimeSilent = true;
                        else
                        {
                            _OperationCompletedWithError = false;
                            _Progress = 0;
                            _tmrOperation.Enabled = true;
                            _RxDateTime = true;
                        }


                    }
                }

            }
            else if (enableDisableDateTimeRxCapability(true))
            {
                // Locally, the receive capability is already enabled at this point. The command
                // sets AUTOMATIC_DATE_APPLY to "false", and the call then blocks for up to 5000
                // waiting for the response that carries the same sequence number.
                checkAndSetSubscription();
                IPSStandardMessage mesg = new IPSStandardMessage();
                mesg.component = CONFIG_STDINT_COMPONENT;
                mesg.command = "COMMAND_SET";
                mesg.subCommand = "AUTOMATIC_DATE_APPLY";
                mesg.parameter = "false";
                int seqnum = mesg.SendCommand();
                IPSStandardMessage responsemsg = new IPSStandardMessage();
                _StdIntSubscriber.waitForStdIntResponse(seqnum, 5000, ref responsemsg);
                // Without a RESPONSE_OK reply the request counts as failed, and the receive
                // capability enabled above stays enabled.
                if (responsemsg != null)
                {
                    if (responsemsg.response == "RESPONSE_OK")
                    {
                        functionReturn = true;
                        if (silentMode)
                            _RxDateTimeSilent = true;
                        else
                        {
                            _OperationCompletedWithError = false;
                            _Progress = 0;
                            _tmrOperation.Enabled = true;
                            _RxDateTime = true;
                        }
                        Logger.log("AUTOMATIC_DATE_APPLY RESPONSE_OK");
                    }
                }
            }
            else
            {
                Logger.log("Error setting DATETIME RX Capability");
            }

            if (functionReturn)
                OnChangedStatus();

            return functionReturn;
        }

        /// <summary>
        /// Completes a remote request. The handler detaches itself only on success, so an
        /// unsuccessful event leaves it attached for a later reply. The epoch in
        /// localTimeStampInSeconds is converted to both a UTC and a local DateTime.
        /// </summary>
        private void ModelDiagnostic_DateTimeReceived(object sender, bool success, DiagnosticDateTimeInfo statusInfo)
        {
            if (success)
            {
                Logger.log("Successfully received date and time from remote NorviDor Server");

                Models.Instance.ModelDiagnostic.DateTimeReceived -= this.ModelDiagnostic_DateTimeReceived;

                DateTime utcdate = Utils.ConvertEpochToUTC0Time(statusInfo.localTimeStampInSeconds);
                DateTime localdate = Utils.ConvertEpochToLocalTime(statusInfo.localTimeStampInSeconds);
                long epoch = statusInfo.localTimeStampInSeconds;

                _SystemTime = new SystemDateTime(utcdate, localdate, epoch);
                OnDateReceived(utcdate, localdate, epoch, _RxDateTimeSilent);
                Logger.log("Rx Date time");
                // A visible request finishes here: the timer stops and Progress is set to its
                // maximum so a bar shows full, then the progress and status events fire. A silent
                // request just clears its flag.
                if (_RxDateTime)
                {
                    _RxDateTime = false;
                    _OperationCompletedWithError = false;
                    _tmrOperation.Enabled = false;
                    _Progress = TIMEOUT_WAIT_RX_DATETIME;
                    OnOperationProgress();
                    OnChangedStatus();
                }
                else if (_RxDateTimeSilent)
                    _RxDateTimeSilent = false;
            }
        }


        /// <summary>
        /// Switches the capability logged as DATETIMESYNC_SERVICE on the selected interface's MAC.
        /// It fails when no interface is selected or when SetLocalCap returns a negative value.
        /// </summary>
        private bool enableDisableDateTimeRxCapability(bool action)
        {
            bool functionReturn = false;
            InterfaceDefinition mosu = UPTKManager.Instance.SelectedInterface;
            if ((mosu != null) && (UPTK_Extension_Wrapper.SetLocalCap(43, action, mosu.MacAddr) >= 0))
            {
                Logger.log(string.Format("Capability DATETIMESYNC_SERVICE changed to {0}", action));
                functionReturn = true;
            }
            return functionReturn;
        }

        /// <summary>
        /// Same pattern for the capability logged as DATETIMESYNC_SERVICE_SOURCE, using the MAC
        /// given by the caller.
        /// </summary>
        private bool enableDisableDateTimeTxCapability(bool action, string localmac)
        {
            bool functionReturn = false;
            if (UPTK_Extension_Wrapper.SetLocalCap(56, action, localmac) >= 0)
            {
                Logger.log(string.Format("Capability DATETIMESYNC_SERVICE_SOURCE changed to {0}", action));
                functionReturn = true;
            }
            return functionReturn;
        }
        /// <summary>
        /// Enables the source capability on the selected interface, sends COMMAND_SET
        /// SUBCMD_SET_DATE and waits for the matching response. On RESPONSE_OK the calling thread
        /// sleeps 2000 ms before the method returns true. The source capability is switched off
        /// again whatever the outcome, but only if enabling it succeeded.
        /// </summary>
        public bool sendSetDateCommand()
        {
            bool functionReturn = false;
            InterfaceDefinition mosu = UPTKManager.Instance.SelectedInterface;
            if ((mosu != null) && enableDisableDateTimeTxCapability(true, mosu.MacAddr))
            {
                checkAndSetSubscription();

                if (_StdIntSubscriber != null)
                {
                    IPSStandardMessage mesg = new IPSStandardMessage();
                    mesg.component = CONFIG_STDINT_COMPONENT;
                    mesg.command = "COMMAND_SET";
                    mesg.subCommand = "SUBCMD_SET_DATE";
                    int seqnum = mesg.SendCommand();
                    IPSStandardMessage responsemsg = new IPSStandardMessage();
                    _StdIntSubscriber.waitForStdIntResponse(seqnum, 5000, ref responsemsg);
                    if (responsemsg != null)
                    {
                        if (responsemsg.response == "RESPONSE_OK")
                        {
                            Logger.log("SUBCMD_SET_DATE RESPONSE_OK");
                            System.Threading.Thread.Sleep(2000);
                            functionReturn = true;
                        }
                    }
                }

                enableDisableDateTimeTxCapability(false, mosu.MacAddr);
            }
            return functionReturn;
        }

        private void _StdIntSubscriber_NewSubscriberMessage(object sender, IPSStandardMessage newmsg)
        {
            if ((newmsg.component == CONFIG_STDINT_COMPONENT) && (newmsg.command == "DATERECEIVED"))
            {
                // The parameter must split into exactly four '|'-separated fields, so a value with
                // three fields is ignored. Field 0 is parsed as UTC, field 3 as local time and
                // field 2 as the epoch; field 1 is unused. DateTime.Parse and long.Parse throw on
                // malformed fields.
                string[] responsecodes = newmsg.parameter.Split('|');
                if (responsecodes.Length == 4)
                {
                    _SystemTime = new SystemDateTime(DateTime.Parse(responsecodes[0]), DateTime.Parse(responsecodes[3]), long.Parse(responsecodes[2]));
                    OnDateReceived(DateTime.Parse(responsecodes[0]), DateTime.Parse(responsecodes[3]), long.Parse(responsecodes[2]), _RxDateTimeSilent);
                    Logger.log("Rx Date time");
                    if (_RxDateTime)
                    {
                        _RxDateTime = false;
                        _OperationCompletedWithError = false;
                        _tmrOperation.Enabled = false;
                        _Progress = TIMEOUT_WAIT_RX_DATETIME;
                        OnOperationProgress();
                        // Unlike the remote path, the local path also disables the receive
                        // capability when a visible request completes; a silent completion leaves
                        // it enabled.
                        enableDisableDateTimeRxCapability(false);
                        OnChangedStatus();

                    }
                    else if (_RxDateTimeSilent)
                        _RxDateTimeSilent = false;
                }
            }
        }

        /// <summary>
        /// Each tick adds one to Progress. On tick 300 the request is abandoned: the capability is
        /// disabled, the error flag is set and the status event fires. OnOperationProgress fires on
        /// every tick, including the last.
        /// </summary>
        void _tmrOperation_Tick(object sender, EventArgs e)
        {
            _Progress++;
            if (_Progress == TIMEOUT_WAIT_RX_DATETIME)
            {
                enableDisableDateTimeRxCapability(false);
                _OperationCompletedWithError = true;
                _tmrOperation.Enabled = false;
                _RxDateTime = false;
                OnChangedStatus();

            }
            OnOperationProgress();
        }

    }
}
