/*
 * Tracks one firmware-update command session against the shared FWUpdateManager and turns its
 * ManagerState changes into calls on per-state handlers that subclasses supply. InitAutomation
 * subscribes to PropertyChanged and sets the cycle limit, EnterSession marks the session busy, and
 * ExitSession unsubscribes, clears Busy and raises OnSessionEnd. Each handler receives the state
 * the manager was in before the change, so subclasses can react to transitions rather than to
 * states alone.
 */
namespace DorroVan.Fup
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;

    using SelroVia;

    [SuppressMessage("Maintainability", "CA1515: Consider making public types internal", Justification = "Library project")]
    internal abstract class CmdSession
    {
        /// <summary>
        /// Outcomes passed to OnSessionEnd when ExitSession ends a session.
        /// </summary>
        public enum eCmdResult
        {
            Success,
            NotStarted,
            Interrupted,
            ClearErrorFail,
            InvalidSessionState,
            Finished
        }

        public delegate void EndSessionHandler(eCmdResult result);

        /// <summary>
        /// Raised on each ExitSession call, after the manager subscription is removed and Busy is
        /// cleared, so a listener can start a new session.
        /// </summary>
        public event EndSessionHandler OnSessionEnd;

        // ----------------------------------------------------------------------------

        public FWUpdateManager CmdManager => FWUpdateManager.Instance;

        // ----------------------------------------------------------------------------

        protected void InitAutomation(int maxRecycles)
        {
            // Counting starts at 1 for the cycle about to run; with maxRecycles 3, GetAutomation
            // reports ON at counts 1 and 2 and OFF at 3, so a subclass that advances the counter
            // only while ON runs three cycles, and 0 or 1 give one.
            this.RecycleCounter = 1;
            this.MaxRecycles = maxRecycles;

            this.CmdManager.AutomaticRefresh = true;

            // Removing before adding keeps a repeated InitAutomation from subscribing twice, which
            // would dispatch every state change twice.
            this.CmdManager.PropertyChanged -= this.OnCmdManagerPropertyChanged;
            this.CmdManager.PropertyChanged += this.OnCmdManagerPropertyChanged;

            Utils.LogV(string.Format("AUTOMATION started for {0} cycles", this.MaxRecycles));
        }

        public void StopAutomation()
        {
            // Logs only when cycles were still left, meaning automation was cut short rather than
            // used up.
            if (this.RecycleCounter < this.MaxRecycles)
            {
                Utils.LogV("AUTOMATION switched OFF");
            }

            // Zeroing both makes GetAutomation report OFF until InitAutomation runs again.
            this.RecycleCounter = 0;
            this.MaxRecycles = 0;
        }

        protected bool GetAutomation()
        {
            bool s = this.RecycleCounter < this.MaxRecycles;
            Utils.LogV("AUTOMATION is " + (s ? "ON" : "OFF"));
            return s;
        }

        /// <summary>
        /// Set by EnterSession and cleared by ExitSession; LocalUpdateSession.Start checks it to
        /// refuse overlapping sessions.
        /// </summary>
        protected bool Busy { get; private set; }

        // ----------------------------------------------------------------------------

        protected void EnterSession()
        {
            this.Busy = true;
        }

        protected void ExitSession(eCmdResult result)
        {
            this.CmdManager.PropertyChanged -= this.OnCmdManagerPropertyChanged;
            this.Busy = false;
            this.OnSessionEnd?.Invoke(result);
        }

        // ----------------------------------------------------------------------------

        private void OnCmdManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications from the manager are ignored; only state changes drive
            // the session.
            if (e.PropertyName == nameof(FWUpdateManager.ManagerState))
            {
                FWUpdateState oldState = this.PreviousState;

                FWUpdateState newState = this.CmdManager.ManagerState;
                Utils.LogN("Update Manager State = " + newState.ToString());
                // Stored before dispatch so this handler gets the prior state as oldState and the
                // next change sees this one as its prior state.
                this.PreviousState = newState;

                switch (newState)
                {
                    case FWUpdateState.IDLE:
                        this.OnCmdManagerIDLE(oldState);
                        break;

                    case FWUpdateState.WARNING:
                        this.OnCmdManagerWARNING(oldState);
                        break;

                    case FWUpdateState.SAFE_DOWNLOAD:
                        this.OnCmdManagerSAFE_DOWNLOAD(oldState);
                        break;

                    case FWUpdateState.SMART_UPDATE:
                        this.OnCmdManagerSMART_UPDATE(oldState);
                        break;

                    case FWUpdateState.CLEAR_WARNING:
                        this.OnCmdManagerCLEAR_WARNING(oldState);
                        break;

                    case FWUpdateState.APPLY_FLEX_OPT:
                        this.OnCmdManagerAPPLY_FLEX_OPT(oldState);
                        break;

                    case FWUpdateState.SRV_MONITOR:
                        this.OnCmdManagerSRV_MONITOR(oldState);
                        break;

                    // Any state without a handler above ends the session as InvalidSessionState
                    // and cancels remaining cycles.
                    default:
                        this.StopAutomation();
                        this.ExitSession(eCmdResult.InvalidSessionState);
                        break;
                }
            }
        }

        // ----------------------------------------------------------------------------

        protected abstract void OnCmdManagerIDLE(FWUpdateState oldState);

        protected abstract void OnCmdManagerWARNING(FWUpdateState oldState);

        protected abstract void OnCmdManagerSAFE_DOWNLOAD(FWUpdateState oldState);

        protected abstract void OnCmdManagerSMART_UPDATE(FWUpdateState oldState);

        protected abstract void OnCmdManagerCLEAR_WARNING(FWUpdateState oldState);

        protected abstract void OnCmdManagerAPPLY_FLEX_OPT(FWUpdateState oldState);

        protected abstract void OnCmdManagerSRV_MONITOR(FWUpdateState oldState);

        // ----------------------------------------------------------------------------

        private FWUpdateState PreviousState;
        /// <summary>
        /// Protected so a subclass can advance it to the next cycle; compared with MaxRecycles in
        /// GetAutomation and StopAutomation.
        /// </summary>
        protected int RecycleCounter;
        private int MaxRecycles;
    }
}
