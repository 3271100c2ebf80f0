/*
 * Turns precursors or acquisitions into a two-column matrix for the instrument-time chart, with
 * retention times in minutes in column 0 and instrument time in milliseconds in column 1, both
 * taken from InstTimeHelper.
 */
using Accord.Math;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class ChartDataSeries
    {
        public double[,] InstrumentTimeMSec { get; set; } // first column is chromatography time, second column is instrument time

        public ChartDataSeries() 
        {
            InstrumentTimeMSec = Matrix.Create(0, 0, 0.0);
        }

        public void SetData(List<Precursor> precursors, RefinementParams refinement_params)
        {
            // Each precursor becomes its own acquisition before taking the shared path.
            List<Acquisition> acquisitions = precursors.Select(x => new Acquisition(x, refinement_params)).ToList();
            SetData(acquisitions, refinement_params);
        }
        public void SetData(List<Acquisition> acquisitions, RefinementParams refinement_params)
        {
            // An empty list keeps the previous matrix instead of clearing it.
            if (acquisitions.Count == 0) return;

            InstTimeHelper inst_time_helper = new InstTimeHelper(acquisitions, refinement_params);
            inst_time_helper.AddAcquisitionList(acquisitions, refinement_params);

            InstrumentTimeMSec = Matrix.Create(inst_time_helper.RetentionTimesMin.Length, 2, 0.0);
            Matrix.SetColumn(InstrumentTimeMSec, 0, inst_time_helper.RetentionTimesMin);
            Matrix.SetColumn(InstrumentTimeMSec, 1, inst_time_helper.InstrumentTimeMSec);
        }
    }
}
