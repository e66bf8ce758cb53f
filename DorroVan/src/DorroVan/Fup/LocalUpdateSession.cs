/*
 * Runs local firmware updates through FWUpdateManager, optionally repeating them for a set number
 * of cycles. Start makes the first StartUpdate call, and the inherited state dispatch drives the
 * rest: IDLE reached from a download or smart update ends as Success, WARNING triggers
 * ClearErrors, and IDLE reached from CLEAR_WARNING either starts the next cycle or ends as
 * Finished.
 */
namespace DorroVan.Fup
{
    using System.Diagnostics.CodeAnalysis;

    using SelroVia;

    [SuppressMessage("Maintainability", "CA1515: Consider making public types internal", Justification = "Library project")]
    internal class LocalUpdateSession : CmdSession
    {
        public bool Start(int maxRecycles)
        {
            // A session already in progress is left untouched and the call reports false.
            if (this.Busy)
            {
                return false;
            }

            // Subscribes to state changes before StartUpdate, so transitions raised during the
            // start are seen.
            this.InitAutomation(maxRecycles);

            Utils.LogV("Starting Update Cycle " + this.RecycleCounter.ToString());
            if (this.CmdManager.StartUpdate())
            {
                this.EnterSession();
                return true;
            }

            // if failed then session should be initiated in order to bypass LocalUpdateSessionAborted
            this.StopAutomation();
            this.ExitSession(eCmdResult.NotStarted);
            return false;
        }

        // ----------------------------------------------------------------------------

        protected override void OnCmdManagerIDLE(FWUpdateState oldState)
        {
            // A finished download or smart update counts as success and cancels remaining cycles,
            // so recycling continues only through the recovery path below.
            if (oldState == FWUpdateState.SAFE_DOWNLOAD ||
                oldState == FWUpdateState.SMART_UPDATE)
            {
                this.StopAutomation();
                this.ExitSession(eCmdResult.Success);
                return;
            }

            if (oldState == FWUpdateState.CLEAR_WARNING)
            {
                // With maxRecycles 2, the first recovery finds count 1 below 2 and starts cycle 2;
                // the next finds 2 not below 2 and ends as Finished.
                if (this.GetAutomation())
                {
                    this.RecycleCounter++;
                    Utils.LogV("Starting Update Cycle " + this.RecycleCounter.ToString());

                    if (!this.CmdManager.StartUpdate())
                    {
                        this.StopAutomation();
                        this.ExitSession(eCmdResult.Interrupted);
                    }
                }
                else
                {
                    this.ExitSession(eCmdResult.Finished);
                }

                return;
            }
        }

        protected override void OnCmdManagerWARNING(FWUpdateState oldState)
        {
            // A warning right after clearing means the clear did not succeed, so the session ends
            // instead of retrying.
            if (oldState == FWUpdateState.CLEAR_WARNING)
            {
                this.StopAutomation();
                this.ExitSession(eCmdResult.ClearErrorFail);
            }
            else
            {
                Utils.LogV("Starting Error Recovery");
                this.CmdManager.ClearErrors();
            }
        }

        /// <summary>
        /// No action here; the session reacts only when the next state arrives.
        /// </summary>
        protected override void OnCmdManagerSAFE_DOWNLOAD(FWUpdateState oldState)
        {
        }

        protected override void OnCmdManagerSMART_UPDATE(FWUpdateState oldState)
        {
        }

        protected override void OnCmdManagerCLEAR_WARNING(FWUpdateState oldState)
        {
        }

        /// <summary>
        /// This session treats these states as invalid and ends itself.
        /// </summary>
        protected override void OnCmdManagerAPPLY_FLEX_OPT(FWUpdateState oldState)
        {
            this.StopAutomation();
            this.ExitSession(eCmdResult.InvalidSessionState);
        }

        protected override void OnCmdManagerSRV_MONITOR(FWUpdateState oldState)
        {
            this.StopAutomation();
            this.ExitSession(eCmdResult.InvalidSessionState);
        }
    }
}
