namespace SelroVia
{
    /// <summary>
    /// Maps the progress of one phase (0-100 %) onto its share [start, end] of a global progress
    /// bar and raises GlobalProgress with the global value.
    /// </summary>
    public class PhaseProgressNotifier
    {
        public delegate void ProgressEventHandler(double globalProgress);

        public event ProgressEventHandler GlobalProgress;

        public double Start { get; private set; }
        public double End { get; private set; }

        public PhaseProgressNotifier(double start, double end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// phaseProgress is clamped to 0-100; the global value is Start + (End - Start) * phaseProgress / 100.
        /// </summary>
        public void SetPhaseProgress(double phaseProgress)
        {
            if (phaseProgress < 0)
                phaseProgress = 0;
            else if (phaseProgress > 100)
                phaseProgress = 100;

            GlobalProgress?.Invoke(Start + (End - Start) * phaseProgress / 100.0);
        }
    }
}
