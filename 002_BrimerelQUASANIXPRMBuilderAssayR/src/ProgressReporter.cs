/*
 * Forwards status text to a progress display and percentages to a background worker. Either one
 * may be absent, so callers can report progress without null checks.
 */
using System.ComponentModel;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class ProgressReporter : IProgressReporter
    {
        public BackgroundWorker Worker { get; set; }
        public ProgressDisplay ProgressDisplay { get; set; }

        public ProgressReporter(BackgroundWorker worker, ProgressDisplay progress_display)
        {
            Worker = worker;
            ProgressDisplay = progress_display;
        }

        public ProgressReporter()
        {
            // noop
        }

        public void SetProgressTextMessage(string message)
        {
            if (ProgressDisplay != null)
                this.ProgressDisplay.ProgressText.Value = message;
        }

        public void AppendProgressTextMessage(string message)
        {
            if (ProgressDisplay != null)
            {
                // Joins with ": " unless the current text is empty, so "Loading" plus "file"
                // becomes "Loading: file".
                string sep = string.IsNullOrEmpty(ProgressDisplay.ProgressText.Value) ? "" : ": ";
                ProgressDisplay.ProgressText.Value += sep + message;
            }
        }

        public void SetProgressAmount(int progress_percentage)
        {
            // BackgroundWorker.ReportProgress throws unless the worker has WorkerReportsProgress
            // set.
            if (Worker != null)
                Worker.ReportProgress(progress_percentage);
        }

        public bool IsCanceled
        {
            get
            {
                // With no worker, the operation is reported as not canceled; otherwise the
                // worker's CancellationPending flag is read.
                if (Worker == null)
                    return false;
                return Worker.CancellationPending;
            }
        }
    }
}
