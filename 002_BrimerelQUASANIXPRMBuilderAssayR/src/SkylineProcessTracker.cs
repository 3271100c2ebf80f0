/*
 * Tracks whether a Skyline process is still running and exposes the result as the bindable
 * IsConnected flag. SetProcessID marks it connected and starts a background worker that polls the
 * process every 250 ms. When the process exits, the worker marks itself cancelled, and the
 * completion handler then clears IsConnected.
 */
using System.ComponentModel;
using Brimerel.QUASANIX.Common.SignalProcessing;


namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    internal class SkylineProcessTracker : UIBinding
    {
        private BackgroundWorker _worker;
        private int _process_id;

        public bool IsConnected 
        { 
            get { return _is_skyline_connected; }
            set
            {
                _is_skyline_connected = value;
                // Raises change notification on every set, even when the value is unchanged, so
                // bound UI always refreshes.
                OnPropertyChanged("IsConnected");
            }
        }
        private bool _is_skyline_connected = false;

        public SkylineProcessTracker()
        {
            IsConnected = false;
        }

        public void SetProcessID(int process_id)
        {
            IsConnected = true;
            _process_id = process_id;
            _worker = new BackgroundWorker();
            _worker.WorkerReportsProgress = false;
            _worker.DoWork += new DoWorkEventHandler(worker_PollForSkylineProcess);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _worker.WorkerSupportsCancellation = true;
            _worker.RunWorkerAsync();
        }

        private void worker_PollForSkylineProcess(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            while (WindowHelper.IsRunning(_process_id))
            {
                System.Threading.Thread.Sleep(250);
            }
            worker.CancelAsync();
            // Setting Cancel makes RunWorkerCompleted see Cancelled as true, which is the only
            // path that clears IsConnected.
            e.Cancel = true;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                IsConnected = false;
            }
        }

    }
}
