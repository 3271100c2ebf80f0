/*
 * Drives the refinement workflow on one background worker at a time: loading a report into
 * AllPrecursors, computing neighbour info for targeted DIA, exporting methods, and pruning the
 * open Skyline document. Each public action rebuilds _worker with its own DoWork and completion
 * handlers and starts it through RunWorker, which shows progress and disables the tools until
 * CompletedCommon restores them. A successful load continues into UpdateUserMetricsCharts, which
 * filters AllPrecursors into RefinedPrecursors. That calls UpdateAssayCharts, which splits them
 * into OptimizedAcquisitions, and then UpdateChartTitles. Export and Skyline sync read
 * OptimizedAcquisitions, so they depend on that chain having run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class ReportManagement
    {
        /// <summary>
        /// Replaced by each Initialize method, so it refers to the worker of the latest action;
        /// SetWindowWorkers keeps the progress reporter pointed at the same instance.
        /// </summary>
        private BackgroundWorker _worker;

        private MainWindow _main_window;
        private SkylineTool.SkylineToolClient _skyline_tool_client;
        private RefinementParams _refinement_params;
        private ProgressReporter _progress_reporter;
        private UIParameter<bool> _tools_enabled;
        private ChartsUserMetrics _charts_user_metrics;
        private ChartInstTime _chart_inst_time;
        private ChartTitles _chart_titles;
        private CheckBox _is_load_balanced_checkbox;

        /// <summary>
        /// Every precursor read from the report; it is replaced only by a load that returns at
        /// least one precursor.
        /// </summary>
        public List<Precursor> AllPrecursors { get; set; } = new List<Precursor>();
        /// <summary>
        /// Subset of AllPrecursors that passes the user thresholds, and the heavy-label filter
        /// under absolute quantitation; recomputed by UpdateUserMetricsCharts.
        /// </summary>
        public List<Precursor> RefinedPrecursors { get; set; } = new List<Precursor>();
        private CreateMethods _create_methods = new CreateMethods();
        /// <summary>
        /// Groups of acquisitions produced by the Metrics split; UpdateChartTitles passes the outer
        /// count and the precursor total of the first inner list to the titles.
        /// </summary>
        public List<List<Acquisition>> OptimizedAcquisitions = new List<List<Acquisition>>();

        public ReportManagement(MainWindow main_window, RefinementParams refinement_params, UIParameter<bool> tools_enabled, ChartsUserMetrics charts_user_metrics,
            ChartInstTime chart_inst_time, ChartTitles chart_titles, CheckBox is_load_balanced_checkbox, ProgressDisplay progress_display)
        {
            _main_window = main_window;
            _refinement_params = refinement_params;
            _tools_enabled = tools_enabled;
            _charts_user_metrics = charts_user_metrics;
            _chart_inst_time = chart_inst_time;
            _chart_titles = chart_titles;
            _is_load_balanced_checkbox = is_load_balanced_checkbox;

            // The worker made here is replaced straight away by InitializeWorkerLoadReport; the
            // reporter is created afterwards, so it is bound to that replacement.
            _worker = new BackgroundWorker();
            InitializeWorkerLoadReport();

            _progress_reporter = new ProgressReporter(_worker, progress_display);
        }

        /// <summary>
        /// True only once a split has produced at least one acquisition in the first group.
        /// </summary>
        public bool IsOptimized => OptimizedAcquisitions.Count > 0 && OptimizedAcquisitions[0].Count > 0;
        public bool CanExportToSkyline => _create_methods.CanExportSkylineFile(_refinement_params);

        public void SetSkylineToolClient(SkylineTool.SkylineToolClient client)
        {
            _skyline_tool_client = client;
        }
        /// <summary>
        /// The null check is needed because the constructor builds the first worker before the
        /// progress reporter exists.
        /// </summary>
        private void SetWindowWorkers()
        {
            if (_progress_reporter != null)
            {
                _progress_reporter.Worker = _worker;
            }
        }
        /// <summary>
        /// Each Initialize method discards the previous worker and builds a fresh one, so handlers
        /// from an earlier action never stay attached; the load worker completes through
        /// worker_RunWorkerLoadReportCompleted to continue into the chart chain.
        /// </summary>
        private void InitializeWorkerLoadReport()
        {
            _worker = new BackgroundWorker();
            SetWindowWorkers();
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += new DoWorkEventHandler(worker_DoWorkLoadReport);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerLoadReportCompleted);
            _worker.WorkerSupportsCancellation = true;
        }
        private void InitializeWorkerExportMethod()
        {
            _worker = new BackgroundWorker();
            SetWindowWorkers();
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += new DoWorkEventHandler(worker_DoWorkExportMethod);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _worker.WorkerSupportsCancellation = true;
        }
        /// <summary>
        /// Sync reports no progress, so no ProgressChanged handler is attached; its DoWork sets the
        /// bar to indeterminate instead.
        /// </summary>
        private void InitializeWorkerSyncWithSkyline()
        {
            _worker = new BackgroundWorker();
            SetWindowWorkers();
            _worker.WorkerReportsProgress = false;
            _worker.DoWork += new DoWorkEventHandler(worker_DoWorkSyncWithSkyline);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            _worker.WorkerSupportsCancellation = true;
        }
        private void InitializeWorkerNeighborInfo()
        {
            _worker = new BackgroundWorker();
            SetWindowWorkers();
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += new DoWorkEventHandler(worker_DoWorkSetNeighborInfo);
            _worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompletedNeighborInfo);
            _worker.WorkerSupportsCancellation = true;
        }
        /// <summary>
        /// Starts only when the current worker is idle and the report file name is not empty; on
        /// start it shows the progress display and disables the tools until CompletedCommon
        /// re-enables them.
        /// </summary>
        private void RunWorker()
        {
            if (!_worker.IsBusy && _refinement_params.ReportFileName.Value != string.Empty)
            {
                _worker.RunWorkerAsync();
                _progress_reporter.ProgressDisplay.Visibility = Visibility.Visible;
                _tools_enabled.Value = false;
            }
        }

        public void LoadReport()
        {
            InitializeWorkerLoadReport();
            RunWorker();
        }
        public void ExportMethod()
        {
            InitializeWorkerExportMethod();
            RunWorker();
        }
        public void SyncWithSkyline()
        {
            InitializeWorkerSyncWithSkyline();
            RunWorker();
        }
        public void OnClosing()
        {
            _create_methods.KillProcess();
        }
        /// <summary>
        /// Presence is judged only by whether a method XML can be obtained.
        /// </summary>
        public bool IsThoriumSWInstalled()
        {
            return _create_methods.GetMethodXML() != null;
        }

        /// <summary>
        /// Runs only when targeted DIA is selected and every file is targeted DIA; neighbour info
        /// is computed on a worker only when TargetedDIA says it is needed, otherwise the charts
        /// refresh directly.
        /// </summary>
        public void ComputeTargetedDIAInfo()
        {
            if (_refinement_params.IsTDIA && _refinement_params.AreAllFilesTDIA)
            {
                if (TargetedDIA.ShouldComputeInfo(AllPrecursors))
                {
                    InitializeWorkerNeighborInfo();
                    RunWorker();
                }
                else
                {
                    UpdateUserMetricsCharts();
                }
            }
        }

        /// <summary>
        /// Reads the report, then seeds the parameter ranges from it; an empty result leaves
        /// AllPrecursors and the ranges as they were.
        /// </summary>
        private void worker_DoWorkLoadReport(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            List<Precursor> precursors = Report.OpenReport(_refinement_params.ReportFileName.FullPath, _refinement_params, _progress_reporter);

            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
            else
            {
                if (precursors.Count > 0)
                {
                    AllPrecursors = precursors;

                    // The retention-time range runs from zero to 2.5% past the latest median
                    // retention time, e.g. a maximum of 40.0 min gives "0.0-41.0".
                    double max_median_rt_min = AllPrecursors.Max(x => x.MedianRTMin);
                    _refinement_params.RangeRetentionTimeMin.Value = string.Format("0.0-{0:F1}", max_median_rt_min * 1.025);

                    // The scan range comes from the mass range of the current document state,
                    // formatted to one decimal.
                    ModificationUtils.MassRange range = ModificationUtils.GetMassRangeForDocumentState(_refinement_params);
                    _refinement_params.ScanRange.Value = string.Format("{0:F1}-{1:F1}", range.FirstMass, range.LastMass);

                    // The peak-width range, the current width and the apex width all come from the
                    // same bounds, so the current width starts at the centre of the range.
                    ChartBoundaryUtils.Bounds peak_width_bounds = ChartBoundaryUtils.GetPeakWidthBounds(AllPrecursors);
                    _refinement_params.RangeLCPeakWidthSec.Value = string.Format("{0:F1}-{1:F1}", peak_width_bounds.Min, peak_width_bounds.Max);
                    _refinement_params.LCPeakWidthSec.Value = peak_width_bounds.Center;
                    _refinement_params.ApexLCPeakWidthSec = peak_width_bounds.Center;
                }
            }
        }

        /// <summary>
        /// Exceptions are caught and shown in a message box, so the completion handler sees no
        /// Error and refreshes the charts even after a failed export.
        /// </summary>
        private void worker_DoWorkExportMethod(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                if (_refinement_params.GetAnalyzerType() == InstTimeUtils.AnalyzerType.QE)
                { // retention time alignment is only for QE systems
                    AlignmentManagement.CreateAlignmentData(_refinement_params, _progress_reporter);
                }

                // The precursor files are written first because the folder path they return is the
                // input for the Skyline export below.
                string skyline_temp_folder_path = _create_methods.ExportPrecursorFiles(OptimizedAcquisitions, _refinement_params, _progress_reporter);

                _create_methods.ExportMethodFiles(OptimizedAcquisitions, _refinement_params, _progress_reporter);
                if (CanExportToSkyline)
                {
                    // The Skyline export reports no measurable steps, so the bar switches to
                    // indeterminate; CompletedCommon turns it back off.
                    _progress_reporter.ProgressDisplay.ProgressBar.IsIndeterminate = true;
                    _create_methods.ExportSkylineFile(skyline_temp_folder_path, _refinement_params, _progress_reporter);
                }

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        private void SetDeletingTransitionsMessage()
        {
            _progress_reporter.ProgressDisplay.ProgressBar.IsIndeterminate = true;
            _progress_reporter.ProgressDisplay.ProgressText.Value = "Deleting Transitions in Skyline";
        }
        /// <summary>
        /// Shows the indeterminate deleting message, then prunes the Skyline document and brings
        /// Skyline to the front.
        /// </summary>
        private void worker_DoWorkSyncWithSkyline(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            SetDeletingTransitionsMessage();
            SendSkylineFilteredLocatorsAndBringToFront();

            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }
        private void worker_DoWorkSetNeighborInfo(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // Skips the neighbour computation when nothing is loaded.
            if (AllPrecursors.Count > 0)
            {
                TargetedDIA.SetNeighborInformation(AllPrecursors, _refinement_params, _progress_reporter);
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _progress_reporter.ProgressDisplay.ProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Shared completion step: whatever the outcome, it hides and resets the progress display,
        /// re-enables the tools and refreshes analyzer visibility. It returns true only when the
        /// work was neither cancelled nor faulted, and that result gates each follow-up.
        /// </summary>
        private bool CompletedCommon(RunWorkerCompletedEventArgs e)
        {
            _progress_reporter.ProgressDisplay.Visibility = Visibility.Collapsed;
            _progress_reporter.ProgressDisplay.ProgressBar.Value = 0;
            _progress_reporter.ProgressDisplay.ProgressBar.IsIndeterminate = false;
            _progress_reporter.ProgressDisplay.ProgressText.Value = string.Empty;
            _tools_enabled.Value = true;

            _refinement_params.SetAnalyzerVisibiltyState();

            if (e.Cancelled)
            {
                return false;
            }
            else if (e.Error != null)
            {
                return false;
            }
            return true;
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (CompletedCommon(e))
            {
                UpdateUserMetricsCharts();
            }
        }
        /// <summary>
        /// After a successful load, targeted DIA goes through ComputeTargetedDIAInfo, which may
        /// start another worker before charting; other modes chart at once.
        /// </summary>
        private void worker_RunWorkerLoadReportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (CompletedCommon(e))
            {
                if (_refinement_params.IsTDIA)
                {
                    ComputeTargetedDIAInfo();
                }
                else
                {
                    UpdateUserMetricsCharts();
                }
            }
        }
        private void worker_RunWorkerCompletedNeighborInfo(object sender, RunWorkerCompletedEventArgs e)
        {
            if (CompletedCommon(e))
            {
                UpdateUserMetricsCharts();
            }
            else if (e.Cancelled)
            {
                _refinement_params.AcquisitionType.Value = 0;
            }
        }
        /// <summary>
        /// Keeps a precursor when its first transition is heavy-labelled; precursors with null or
        /// empty transition lists are dropped, and later transitions are not checked.
        /// </summary>
        public List<Precursor> GetHeavyPrecursors(List<Precursor> precursors)
        {
            List<Precursor> result = new List<Precursor>();
            foreach (Precursor precursor in precursors)
            { 
                List<Transition> transitions = precursor.Transitions;
                if (transitions != null &&
                    transitions.Count > 0 &&
                    transitions.First().IsotopeLabelType == IsotopeLabelType.Heavy)
                {
                    result.Add(precursor);
                }
            }
            return result;
        }

        /// <summary>
        /// Order matters: the thresholds filter first, absolute quantitation then keeps only heavy
        /// precursors, targeted DIA isolation extents are set on that final set, and only then are
        /// the charts and the assay split refreshed. Nothing happens when no precursors are loaded.
        /// </summary>
        public void UpdateUserMetricsCharts()
        {
            _refinement_params.UpdateVariableParams();

            if (AllPrecursors.Count > 0)
            {
                RefinedPrecursors = Metrics.RefinePrecursorsByUserParams(AllPrecursors, _refinement_params);
                if (_refinement_params.IsAbsoluteQuan.Value)
                {
                    RefinedPrecursors = GetHeavyPrecursors(RefinedPrecursors);
                }
                if (_refinement_params.IsTDIA)
                {
                    TargetedDIA.SetPrecursorIsolationExtents(RefinedPrecursors, _refinement_params);
                }
                _charts_user_metrics.UpdateRefinedSet(_refinement_params, AllPrecursors, RefinedPrecursors);

                _charts_user_metrics.SetUserThresholds(_refinement_params);
                UpdateAssayCharts();
            }
        }

        /// <summary>
        /// The load-balance checkbox chooses between the best-per-protein split and the plain
        /// split, and AllPrecursors is passed along with the refined set. With no refined
        /// precursors the previous OptimizedAcquisitions remain.
        /// </summary>
        public void UpdateAssayCharts()
        {
            _refinement_params.UpdateVariableParams();

            if (RefinedPrecursors.Count > 0)
            {
                if (_is_load_balanced_checkbox.IsChecked.Value)
                {
                    OptimizedAcquisitions = Metrics.RefinePrecursorsByBestPerProtein(RefinedPrecursors, AllPrecursors, _refinement_params);
                }
                else
                {
                    OptimizedAcquisitions = Metrics.SplitPrecursorsIntoAssays(RefinedPrecursors, AllPrecursors, _refinement_params);
                }

                _chart_inst_time.Update(RefinedPrecursors, OptimizedAcquisitions, _refinement_params);

                UpdateChartTitles();
            }
        }

        public void UpdateChartTitles()
        {
            // Titles update only once a split exists.
            if (RefinedPrecursors.Count > 0 && OptimizedAcquisitions.Count > 0 && OptimizedAcquisitions[0].Count > 0)
            {
                Metrics.CountGoodPrecursors(AllPrecursors, _refinement_params, _chart_titles);

                // total distinct proteins
                int distinct_proteins = Metrics.GroupPrecursorsByProtein(AllPrecursors).Count;

                // total distinct proteins for Optimized set
                HashSet<string> proteins_in_assay = new HashSet<string>();
                // A protein counts once even if its precursors appear in several groups, e.g.
                // protein X in groups 1 and 2 adds 1 to the total.
                foreach (List<Acquisition> acquisitions in OptimizedAcquisitions)
                {
                    List<Precursor> precursor_list = acquisitions
                        .SelectMany(x => x.Precursors)
                        .ToList();
                    Dictionary<string, List<Precursor>> protein_dict = Metrics.GroupPrecursorsByProtein(precursor_list);
                    foreach (string protein in protein_dict.Keys)
                    {
                        proteins_in_assay.Add(protein);
                    }
                }
                int distinct_proteins_in_assay = proteins_in_assay.Count;

                // The fourth figure is the precursor total across the acquisitions of the first
                // group only.
                _chart_titles.SetPrecursorTitles(
                    AllPrecursors.Count,
                    RefinedPrecursors.Count,
                    OptimizedAcquisitions.Count,
                    OptimizedAcquisitions[0].Sum(x => x.Precursors.Count),
                    distinct_proteins,
                    distinct_proteins_in_assay,
                    _refinement_params.IsAbsoluteQuan.Value
                    );
            }
        }

        /// <summary>
        /// Returns the keys of pep_dict found in accepted_peptides; the caller uses only whether
        /// the list is empty.
        /// </summary>
        private List<string> GetGoodPeptideLocators(
            Dictionary<string, Dictionary<string, bool>> pep_dict,
            HashSet<string> accepted_peptides)
        {
            List<string> result = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, bool>> pair in pep_dict)
            {
                string peptide_locator = pair.Key;

                if (accepted_peptides.Contains(peptide_locator))
                {
                    result.Add(peptide_locator);
                }
            }
            return result;
        }

        /// <summary>
        /// Does nothing when no process with that id is running.
        /// </summary>
        public void BringProcessToFront(int id)
        {
            if (WindowHelper.IsRunning(id))
            {
                WindowHelper.BringProcessToFront(id);
            }
        }

        public void SendSkylineFilteredLocatorsAndBringToFront()
        {
            BringProcessToFront(SendSkylineFilteredLocators());
        }

        /// <summary>
        /// Returns the Skyline process id, or -1 when there is no tool client. Deletion works
        /// top-down: a protein with no accepted peptide is deleted whole; otherwise each unaccepted
        /// peptide is deleted, and each transition judged bad within an accepted peptide is
        /// deleted. E.g. protein P with accepted A (t1 good, t2 bad) and unaccepted B yields t2 and
        /// B; protein Q with no accepted peptide yields just Q.
        /// </summary>
        public int SendSkylineFilteredLocators()
        {
            if (_skyline_tool_client == null)
            {
                return -1;
            }

            // record measured peptide locators
            HashSet<string> accepted_peptides = new HashSet<string>();
            // A peptide counts as accepted if any precursor in any acquisition has it as the
            // peptide locator of its first transition.
            foreach (List<Acquisition> acquisitions in OptimizedAcquisitions)
            {
                List<Precursor> precursor_list = acquisitions
                    .SelectMany(x => x.Precursors)
                    .ToList();

                foreach (Precursor precursor in precursor_list)
                {
                    accepted_peptides.Add(precursor.Transitions.First().PeptideLocator);
                }
            }

            // Protein → peptide → transition → is-good tree built over every loaded precursor, not
            // only the refined ones, so precursors left out of the split are pruned as well.
            Dictionary<string, Dictionary<string, Dictionary<string, bool>>> data = new Dictionary<string, Dictionary<string, Dictionary<string, bool>>>();

            foreach (Precursor prec in AllPrecursors)
            {
                List<TransitionMetric> transition_metrics = Metrics.GetTransitionIsGoodEvaluations(prec, _refinement_params);

                foreach (TransitionMetric metric in transition_metrics)
                {
                    string protein_locator = metric.Transition.ProteinLocator;
                    string peptide_locator = metric.Transition.PeptideLocator;
                    string transition_locator = metric.Transition.TransitionLocator;
                    bool transition_is_good = metric.IsGood;

                    if (!data.ContainsKey(protein_locator))
                    {
                        data.Add(protein_locator, new Dictionary<string, Dictionary<string, bool>>());
                    }
                    if (!data[protein_locator].ContainsKey(peptide_locator))
                    {
                        data[protein_locator].Add(peptide_locator, new Dictionary<string, bool>());
                    }
                    // A transition locator repeated under the same peptide makes Add throw.
                    data[protein_locator][peptide_locator].Add(transition_locator, transition_is_good);
                }
            }

            List<string> delete_list = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, Dictionary<string, bool>>> pair in data)
            {
                string protein_locator = pair.Key;
                Dictionary<string, Dictionary<string, bool>> peptide_dict = pair.Value;
                List<string> good_peptides = GetGoodPeptideLocators(peptide_dict, accepted_peptides);
                if (good_peptides.Count == 0)
                {
                    delete_list.Add(protein_locator);
                }
                else
                {
                    foreach (KeyValuePair<string, Dictionary<string, bool>> ppair in peptide_dict)
                    {
                        string pep_locator = ppair.Key;
                        Dictionary<string, bool> transition_dict = ppair.Value;

                        if (!accepted_peptides.Contains(pep_locator))
                        {
                            delete_list.Add(pep_locator);
                        }
                        else
                        {
                            foreach (KeyValuePair<string, bool> tpair in transition_dict)
                            {
                                if (!tpair.Value)
                                {
                                    delete_list.Add(tpair.Key);
                                }
                            }
                        }
                    }
                }
            }

            // Deletion is skipped when Skyline is not running, but the id is still returned for
            // the bring-to-front call.
            int id = _skyline_tool_client.GetProcessId();
            if (WindowHelper.IsRunning(id))
            {
                _skyline_tool_client.DeleteElements(delete_list.ToArray());
            }
            return id;
        }
    }
}
