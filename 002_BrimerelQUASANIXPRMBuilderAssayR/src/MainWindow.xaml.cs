/*
 * Connects the main window's controls to shared parameter objects and sends each user edit to a
 * report manager that redraws the charts. The constructor first builds the chart wrappers and a
 * ReportManagement object, which receives the parameters, titles, charts and the tool-enable flag.
 * It then sets each control's DataContext to one parameter object, so the XAML bindings read
 * Value, IsEnabled, IsVisible and Items from it. Event handlers turn key presses, checkbox
 * toggles and combo selections into calls to UpdateUserMetricsCharts or UpdateAssayCharts. A
 * report is loaded from the file picker, the reload button, or LoadReportExternally, which first
 * creates the Skyline tool client. Sending to Skyline and creating methods act only once
 * ReportManagement.IsOptimized is true, and all of this state is held in static fields shared by
 * every MainWindow instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brimerel.QUASANIX.PRMBuilder.Common;
using Brimerel.QUASANIX.Common.SignalProcessing;
using System.IO;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds every user-editable setting; the constructor binds each control to one of its
        /// members and also passes it to ReportManagement.
        /// </summary>
        static private readonly RefinementParams refinement_params = new RefinementParams();
        static private readonly ChartTitles chart_titles = new ChartTitles();
        /// <summary>
        /// Bound to tool_dock_panel.IsEnabled, so a false Value disables the whole left-hand
        /// settings panel; it is also handed to ReportManagement.
        /// </summary>
        static private UIParameter<bool> tools_enabled = new UIParameter<bool>();
        /// <summary>
        /// Drives the Visibility of the report file grid and the reload button through BoolToVis;
        /// true at startup and set false by LoadReportExternally.
        /// </summary>
        static private UIParameter<bool> is_file_loader_visible = new UIParameter<bool>();
        /// <summary>
        /// Bound to the window Title; LoadReportExternally sets it to the file name of the Skyline
        /// document.
        /// </summary>
        static private UIParameter<string> window_title = new UIParameter<string>();
        /// <summary>
        /// These three are null until the constructor creates them, right after
        /// InitializeComponent, so no handler may call into them before that.
        /// </summary>
        static private ChartsUserMetrics chart_user_metrics;
        static private ChartInstTime chart_inst_time;
        static private ReportManagement report_management;
        /// <summary>
        /// DataContext of the send button and the connection text block; LoadReportExternally gives
        /// it the Skyline process id.
        /// </summary>
        static private SkylineProcessTracker skyline_process_tracker = new SkylineProcessTracker();
        /// <summary>
        /// Stays null unless LoadReportExternally has run, which is why the send handler and
        /// OnClosed check it before use.
        /// </summary>
        static private SkylineTool.SkylineToolClient skyline_tool_client;
        public MainWindow()
        {
            // Must run first, because the named controls used below are null until the XAML has
            // been loaded.
            InitializeComponent();

            // The chart wrappers and ReportManagement come next, before any control gets its
            // DataContext: a combo selects its saved value, and a checkbox saved as ticked is
            // checked, as soon as it is bound, and their handlers call report_management.

            // Runs before the chart wrappers and ReportManagement are created.
            refinement_params.UpdateVariableParams();

            // ChartsUserMetrics takes its seven histogram controls by position, so this order must
            // match its constructor: absolute area, signal to background, relative area,
            // correlation, LC peak width, retention time, then transition count.
            chart_user_metrics = new ChartsUserMetrics(
                abs_area_hist_chart, 
                signal_to_noise_hist_chart, 
                rel_area_hist_chart,
                corr_hist_chart,
                lc_peak_width_hist_chart,
                retention_time_hist_chart,
                num_transitions_hist_chart);
            chart_inst_time = new ChartInstTime(inst_time_series_chart);
            // ReportManagement gets the window, the parameters, the panel-enable flag, both chart
            // wrappers, the titles, the load-balance checkbox and the progress bar.
            report_management = new ReportManagement(
                this,
                refinement_params, 
                tools_enabled, 
                chart_user_metrics, 
                chart_inst_time, 
                chart_titles,
                is_load_balanced_checkbox,
                progress_display);

            main_window.DataContext = window_title;
            skyline_file_grid.DataContext = is_file_loader_visible;
            reload_button.DataContext = is_file_loader_visible;
            // Starts visible so a report can be picked by hand when none is passed in at startup.
            is_file_loader_visible.Value = true;

            tmt_mods_text_block.DataContext = refinement_params.HasTMTMods;
            trans_mode_text_block.DataContext = refinement_params.IsDDA;
            min_area_text_box.DataContext = refinement_params.MinAbsArea;
            min_signal_to_background_text_box.DataContext = refinement_params.MinSignalToBackground;
            min_rel_area_text_box.DataContext = refinement_params.MinRelativeArea;
            min_transition_corr_text_box.DataContext = refinement_params.MinTimeCorrelation;
            lc_peak_width_range_text_box.DataContext = refinement_params.RangeLCPeakWidthSec;
            retention_time_range_text_box.DataContext = refinement_params.RangeRetentionTimeMin;
            min_good_trans_text_box.DataContext = refinement_params.MinGoodTransitions;
            lc_peak_width_sec_text_box.DataContext = refinement_params.LCPeakWidthSec;
            scan_rate_kdasec_combo.DataContext = refinement_params.ScanRate;
            scan_rate_label.DataContext = refinement_params.ScanRate;
            analyzer_type_combo.DataContext = refinement_params.Analyzer;
            resolution_combo.DataContext = refinement_params.Resolution;
            resolution_label.DataContext = refinement_params.Resolution;

            acquisition_type_combo.DataContext = refinement_params.AcquisitionType;
            is_optimized_scan_range.DataContext = refinement_params.IsOptimizedScanRange;
            points_per_peak_text_box.DataContext = refinement_params.PointsPerPeak;
            actual_cycle_sec_text_box.DataContext = refinement_params.CycleTimeSec;
            acquisition_window_text_box.DataContext = refinement_params.AcquisitionWindowMin;
            report_file_name_text_box.DataContext = refinement_params.ReportFileName;

            scan_mass_text_box.DataContext = refinement_params.ScanRange;
            scan_range_label.DataContext = refinement_params.ScanRange;
            min_dwell_label.DataContext = refinement_params.MinDwellTimeMsec;
            min_dwell_text_box.DataContext = refinement_params.MinDwellTimeMsec;
            max_transitions_label.DataContext = refinement_params.MaxNumberTransitions;
            max_transitions_text_box.DataContext = refinement_params.MaxNumberTransitions;

            max_peps_per_prot.DataContext = refinement_params.MaxPeptidesPerProtein;
            is_opt_acq_window_check_box.DataContext = refinement_params.IsOptimizeAcquisitionWidths;
            is_load_balanced_checkbox.DataContext = refinement_params.IsLoadBalanced;
            is_single_charge_per_peptide_checkbox.DataContext = refinement_params.IsSingleChargePerPeptide;
            is_abs_quan_checkbox.DataContext = refinement_params.IsAbsoluteQuan;
            is_combine_dia_windows_check_box.DataContext = refinement_params.CombineSmallDIAWindows;
            // The combine-small-DIA-windows checkbox starts hidden, because its style binds
            // Visibility to this IsVisible flag.
            refinement_params.CombineSmallDIAWindows.IsVisible = false;

            method_template_file_name_text_box.DataContext = refinement_params.MethodTemplateName;
            output_base_name_text_box.DataContext = refinement_params.OutputBaseName;
            protein_priority_file_name_text_box.DataContext = refinement_params.ProteinPriorityFile;
            protein_priority_count_text_block.DataContext = refinement_params.SelectedPrioritizedProteins;
            is_accept_all_precs.DataContext = refinement_params.IsAcceptAllPrecursors;

            abs_area_text_box.DataContext = chart_titles.AbsAreaTitle;
            sigback_text_box.DataContext = chart_titles.SignalToBackgroundTitle;
            rel_area_text_box.DataContext = chart_titles.RelAreaTitle;
            corr_text_box.DataContext = chart_titles.CorrTitle;
            lc_text_box.DataContext = chart_titles.LCPeakWidthTitle;
            retention_time_text_box.DataContext = chart_titles.RetentionTimeTitle;
            num_good_precursors_text_box.DataContext = chart_titles.NumPrecursorsTitle;
            inst_time_text_box.DataContext = chart_titles.InstTimeTitle;

            tool_dock_panel.DataContext = tools_enabled;
            tools_enabled.Value = true;

            send_to_skyline_button.DataContext = skyline_process_tracker;
            skyline_connection_text_block.DataContext = skyline_process_tracker;

            // Both calls come last, once every control is bound; CheckForInstalledInstrument asks
            // report_management whether the method software is installed.
            SetAnalyzerUIVisibility();
            CheckForInstalledInstrument();
        }

        /// <summary>
        /// On main window close check if report is open for display ( ex. profile window )
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Forwards the close so the report manager can deal with any report it still has open.
            report_management.OnClosing();
        }

        /// <summary>
        /// Check if the Stellar software or a dummy thoriumdll dll are in installed, then
        /// depending on the outcome, enable or disable the create method button
        /// </summary>
        private void CheckForInstalledInstrument()
        {
            // Stores the install check in CanExportMethods, which CheckForCanUseMethodExport reads
            // again on every analyzer change.
            refinement_params.CanExportMethods = report_management.IsThoriumSWInstalled();
            CheckForCanUseMethodExport();
        }

        /// <summary>
        /// Update the GUI on whether this program can export a brimerel method file
        /// based on a method file being located, and the analyze type is ion trap.
        /// </summary>
        private void CheckForCanUseMethodExport()
        {
            // Both conditions are needed: with the software installed but a non-Trap analyzer
            // selected, the else branch disables the template box and shows its message.
            if (refinement_params.CanExportMethods && refinement_params.GetAnalyzerType() == InstTimeUtils.AnalyzerType.Trap)
            { 
                // Clears any earlier message text and then sets IsEnabled explicitly, which the
                // text box binds to.
                refinement_params.MethodTemplateName.EnableAndClear();
                refinement_params.MethodTemplateName.IsEnabled = true;
            }
            else
            {
                // Replaces the file name with this hint and disables the box, so no template can
                // be picked until both conditions hold.
                refinement_params.MethodTemplateName.DisableAndShowMessage("Select Iontrap Analyzer and Install Stellar Software to Enable Method File Creation");
                refinement_params.MethodTemplateName.IsEnabled = false;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Dispose below runs only when a client exists and its Skyline process is still
            // running; otherwise the client is left alone.
            Application.Current.Shutdown();
            if (skyline_tool_client != null && WindowHelper.IsRunning(skyline_tool_client.GetProcessId()))
            {
                skyline_tool_client.Dispose();
            }
        }

        /// <summary>
        /// Update the user metrics charts and html report. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxKeyDownEventTransitionMetrics(object sender, KeyEventArgs e)
        {
            // Only Return triggers a redraw, so typing a value does not refresh the charts on
            // every keystroke. This handler serves the transition-metric text boxes and the
            // max-transitions box.
            if (e.Key == Key.Return)
            {
                // When ControlCheck.IsValid rejects the sender, for example after a binding
                // validation error on the typed text, the charts keep their previous state.
                if (!ControlCheck.IsValid((DependencyObject)sender))
                    return;
                report_management.UpdateUserMetricsCharts();
            }
        }

        /// <summary>
        /// Update the instrument time charts and html report. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBoxKeyDownEventInstTime(object sender, KeyEventArgs e)
        {
            // Serves the dwell time, scan range, LC peak width, points per peak, acquisition
            // window and max-peptides-per-protein boxes; only Return acts.
            if (e.Key == Key.Return)
            {
                if (!ControlCheck.IsValid((DependencyObject)sender))
                    return;
                report_management.UpdateAssayCharts();
            }
        }

        /// <summary>
        /// Update the instrument time charts and html report. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Wired to both the resolution and the scan-rate combos.
            report_management.UpdateAssayCharts();
        }

        /// <summary>
        /// Single charge per peptide ( grouping method ) affects the user metrics by chosing
        /// a feature from each precursor that will change the data in the charts and reports. Also affects load balancing and assay time.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void is_single_charge_per_peptide_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            // Also wired to the Checked and Unchecked events of the combine-small-DIA-windows
            // checkbox.
            report_management.UpdateUserMetricsCharts();
        }
            
        /// <summary>
        /// Load balancing and all precs will affect the assay time charts and reports
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void update_assay_charts_for_checkbox(object sender, RoutedEventArgs e)
        {
            // Wired to the Checked and Unchecked events of the load-balanced and
            // optimize-acquisition-windows checkboxes.
            report_management.UpdateAssayCharts();
        }

        /// <summary>
        /// Load the report file. Method is called if refinment results file ( external tool 'PRM_ReportFilter_QUASANIX' )
        /// was passed in as an argument to the program on startup 
        /// </summary>
        /// <param name="report_name"></param>
        /// <param name="skyline_connection"></param>
        /// <param name="skyline_doc_name"></param>
        public void LoadReportExternally(string report_name, string skyline_connection, string skyline_doc_name)
        {
            // The client is created first because the process tracker and ReportManagement both
            // need it before the report is loaded.
            skyline_tool_client = new SkylineTool.SkylineToolClient(skyline_connection, "PRM Refiner");
            skyline_process_tracker.SetProcessID(skyline_tool_client.GetProcessId());
            report_management.SetSkylineToolClient(skyline_tool_client);
            // The report path and document name must be set before LoadReport, which reads them.
            refinement_params.ReportFileName.SetPath(report_name);
            refinement_params.SkylineDocName = skyline_doc_name;
            report_management.LoadReport();
            // Runs after the load and uses the client to locate and set the runner path.
            refinement_params.SkylineRunnerPath.CheckAroundProcessAndSet(skyline_tool_client);
            is_file_loader_visible.Value = false;
            // Path.GetFileName keeps only the last segment, so a document at C:\data\study.sky
            // gives the title study.sky.
            window_title.Value = Path.GetFileName(skyline_doc_name);
        }

        /// <summary>
        /// Event to open the user metrics report file from double click
        /// Load the and bind the properties to reflect the refinement params
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void report_file_name_text_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            refinement_params.ReportFileName.OpenFileDialog();
            // LoadReport is called after the dialog whatever its outcome, using whatever path
            // ReportFileName then holds.
            report_management.LoadReport();
        }

        private void reload_button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Re-reads the report from the current ReportFileName path with the current settings.
            report_management.LoadReport();
        }

        /// <summary>
        /// Open the file dialog and load the method template used to create the new methods ( export )
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void method_template_file_name_text_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            refinement_params.MethodTemplateName.OpenFileDialog();
        }

        /// <summary>
        /// Send the user metrics profile to Skyline through SkylineToolClient
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void send_to_skyline_button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Needs both a client, which only LoadReportExternally creates, and an optimized
            // result; otherwise the click does nothing.
            if (skyline_tool_client != null && report_management.IsOptimized)
            { 
                report_management.SyncWithSkyline();
            }
        }

        /// <summary>
        /// Export a list of Brimerel Methods via NET code ( CreateMethod.exe )
        /// The optimized instrument time correspond to PRMs the user is satisfied with, and can
        /// result in a number of Brimerel methods, each corresponds to a threshold the user specifies.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void create_methods_button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Method export is skipped until the report manager reports an optimized result.
            if (report_management.IsOptimized)
            {
                report_management.ExportMethod();
            }
        }

        /// <summary>
        /// Open the File Dialog to load skyline and load path to SkylineRunner.exe if possible
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void skylinerunner_text_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            refinement_params.SkylineRunnerPath.OpenFileDialog();
        }

        /// <summary>
        /// Open the File Dilaog from the text box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void protein_priority_file_name_text_box_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            refinement_params.ProteinPriorityFile.OpenFileDialog();
            // The cast exposes Value; the assay charts are refreshed only when a file name was
            // chosen, and a null or empty value leaves them as they are.
            if (!string.IsNullOrEmpty(refinement_params.ProteinPriorityFile.Value))
            {
                report_management.UpdateAssayCharts();
            }
        }

        /// <summary>
        /// Clear the file dialog from the text box by pressing back or delete keys
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void protein_priority_file_name_text_box_KeyDown(object sender, KeyEventArgs e)
        {
            // Wired to PreviewKeyDown on a read-only box; Delete or Backspace clears the priority
            // file and redraws the assay charts, and other keys are ignored.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                refinement_params.ProteinPriorityFile.Clear();
                report_management.UpdateAssayCharts();
            }
        }

        /// <summary>
        /// Hide the GUI parameters depending on instrument selected
        /// </summary>
        private void SetAnalyzerUIVisibility()
        {
            // Called from the constructor and from three handlers; any exception from the
            // visibility update is shown in a message box instead of escaping the event handler.
            try
            {
                refinement_params.SetAnalyzerVisibiltyState();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Different instruments affect several GUI options, affecting both charts ( user metrics and assay ).
        /// Also update if the create method button can be enabled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void analyzer_type_combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Visibility is updated first, then the metrics charts, then the export check, since
            // only a Trap analyzer can enable method creation.
            SetAnalyzerUIVisibility();
            report_management.UpdateUserMetricsCharts();
            CheckForCanUseMethodExport();
        }

        /// <summary>
        /// Use or clear the optimized scan ranges and update the assay charts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void is_optimized_scan_ranges_Checked(object sender, RoutedEventArgs e)
        {
            // Toggling the checkbox can show or hide other fields, so visibility is reset before
            // the assay charts are redrawn.
            SetAnalyzerUIVisibility();
            report_management.UpdateAssayCharts();
        }

        /// <summary>
        /// Changing all precs affects both user metrics charts and assay charts
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void is_accept_all_precs_Checked(object sender, RoutedEventArgs e)
        {
            report_management.UpdateUserMetricsCharts();
        }

        /// <summary>
        /// Certain DIA methods have pre-defined scan ranges, depending on DIA type ( wide, very wide, target, etc )
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void acquisition_type_combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetAnalyzerUIVisibility();
            // Targeted DIA goes through ComputeTargetedDIAInfo; every other acquisition type only
            // redraws the user-metric charts.
            if (refinement_params.IsTDIA)
                report_management.ComputeTargetedDIAInfo();
            else
                report_management.UpdateUserMetricsCharts();
        }

        private void is_abs_quan_checkbox_Changed(object sender, RoutedEventArgs e)
        {
            // Handles both Checked and Unchecked of the absolute-quantitation checkbox.
            report_management.UpdateUserMetricsCharts();
        }
    }
}
