/*
 * Holds one precursor ion, identified by compound, m/z, charge, FAIMS CV and isotope label,
 * together with its transitions from one acquisition file. Transitions arrive through
 * AddTransition, which fixes the expected trace length from the first non-empty one and drops
 * repeats. GetChromatograms stacks their intensity traces into a matrix, and MedianRTMin caches
 * their median retention time until another transition is added. The second constructor rebuilds a
 * precursor from a list of scored transitions, and DeepClone uses it to copy one.
 */
using Accord.Math;
using Accord.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;
using Brimerel.QUASANIX.PRMBuilder.Common;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class Precursor : IDeepCloneable<Precursor>, IPrecursorMod
    {
        /// <summary>
        /// Default m/z margin, in the units of ProductMz, that GetMinTransitionMz and
        /// GetMaxTransitionMz put around the transition range.
        /// </summary>
        private const double TRANS_BUFFER_MZ = 10;

        public Precursor(string name, double mz, int z, double faims_cv, IsotopeLabelType isotope_label_type)
        {
            CompoundName = name;
            Mz = mz;
            Z = z;
            FAIMSCV = faims_cv;
            IsotopeLabelType = isotope_label_type;

            Transitions = new List<Transition>();
            // -1 means no transition has been accepted yet, so the first AddTransition sets the
            // trace length.
            NumTimePoints = -1;
            TransitionMetrics = null;
        }

        /// <summary>
        /// Keeps the scalar identity of the source but takes its transitions from the metric list,
        /// so Transitions ends up matching TransitionMetrics. The MedianTrace array reference is
        /// shared with the source, and the cached median starts dirty, so it is recomputed from the
        /// new transitions.
        /// </summary>
        public Precursor(Precursor precursor, List<TransitionMetric> trans_and_metrics)
        {
            CompoundName = precursor.CompoundName;
            Mz = precursor.Mz;
            Z = precursor.Z;
            FAIMSCV = precursor.FAIMSCV;
            IsotopeLabelType = precursor.IsotopeLabelType;
            NumTimePoints = precursor.NumTimePoints;

            Transitions = trans_and_metrics.Select(x => x.Transition).ToList();
            TransitionMetrics = trans_and_metrics.ToList();
            MedianTrace = precursor.MedianTrace;
            TDIAPrecursor = precursor.TDIAPrecursor;
        }

        public Precursor DeepClone()
        {
            // Requires TransitionMetrics to be set, since the first constructor leaves it null;
            // each metric is deep-cloned, and the other fields go through the copy constructor.
            return new Precursor(this, TransitionMetrics.Select(x => x.DeepClone()).ToList());
        }

        object IDeepCloneable.DeepClone()
        {
            return DeepClone();
        }

        public void ConvertToLightIsotope(double modification_mass)
        {
            // Removes the label mass divided by the charge: a mass of 8 at charge 2 lowers Mz by
            // 4, and a charge of 0 or less is treated as 1.
            Mz -= modification_mass / Math.Max(1, Z);
        }

        public bool IsHeavyIsotope
        {
            get { return IsotopeLabelType == IsotopeLabelType.Heavy; }
        }

        public void UpdateCompoundName(string new_name)
        {
            CompoundName = new_name;
        }

        public string CompoundName { get; private set; }

        public double Mz { get; private set; }

        public int Z { get; }

        /// <summary>
        /// The only way this is Double.MaxValue is if there are no FAIMSCVs, any 
        /// real CVs will be &lt; 2:3 electrode distance which will be much less
        /// than Double.MaxValue
        /// </summary>
        public double FAIMSCV { get; }

        public int NumTimePoints { get; set; }

        public List<TransitionMetric> TransitionMetrics { get; set; }

        /// <summary>
        /// These are a snapshot of the very first transitions that were added.
        /// If no peak picking is done, &lt; 3 transitions this will be == to the 
        /// Transition List comprised of the assay refined metrics
        /// But these have potential duplicate transitions
        /// </summary>
        public List<Transition> Transitions { get; }



        public TDIAPrecursor TDIAPrecursor { get; set; } = null;

        /// <summary>
        /// This Extent is in the scan number space and is created based on the TDIAPrecursor
        /// extent when the raw data is retrieved.  
        /// NESTING INFO: I used a class for Extent because nullable object at this
        /// depth on the stack was coming back as always false in ALL cases.  When a nested struct was
        /// nullable it would always report false even when the parent class was cloned.  
        /// Hot fix was to use a class.
        /// </summary>
        public Extent IsolationWidthExtent { get; set; } = null;

        /// <summary>
        /// This uses IsotopeLabelType, the CompoundName, z, and faims
        /// </summary>
        public string UniqueName
        {
            // The CV appears, with two decimals, only when FAIMSCV is below
            // Report.INVALID_FAIMS_CV.
            get { return Report.CreatePrecursorName(CompoundName, Z, FAIMSCV, IsotopeLabelType); }
        }

        public string FileName
        {
            get
            {
                // The first transition stands for all of them; with no transitions the result is
                // an empty string.
                if (Transitions.Count == 0) return string.Empty;
                else return Transitions.First().FileName;
            }
        }

        public string Protein
        {
            get
            {
                if (Transitions.Count == 0) return string.Empty;
                else return Transitions.First().Protein;
            }
        }

        /// <summary>
        /// This is in RTAlignment Time space
        /// </summary>
        public double MedianRTMin
        {
            get
            {
                // The cached value is returned until AddTransition sets _is_dirty again.
                if (!_is_dirty) return _rt_min;

                double[] rts = Vector.Create(Transitions.Count, 0.0);
                for (int t = 0; t < Transitions.Count; ++t)
                {
                    rts[t] = Transitions[t].RetentionTimeMin;
                }

                // Median of the transition retention times using the R6 quantile method: 10, 12
                // and 30 give 12, and no transitions give 0.
                _rt_min = Transitions.Count > 0 ?
                            Measures.Median(rts, false, Accord.Statistics.QuantileMethod.R6, false)
                            : 0;

                _is_dirty = false;

                return _rt_min;
            }
        }

        public IsotopeLabelType IsotopeLabelType { get; private set; } = IsotopeLabelType.Light;

        /// <summary>
        /// Since MVP will have a single combined and aligned rt band we 
        /// need an extra level of integration to get the single best 
        /// prec+z+faims information into a each precursor.
        /// The precursor here is aligned.  Should be presmooth and 
        /// no rt_rwbs
        /// </summary>
        public double[,] MedianTrace { get; set; } = new double[0, 0];

        public double GetMinTransitionMz(double buffer = TRANS_BUFFER_MZ, bool round = true)
        {
            if (Transitions.Count == 0)
            {
                throw new ApplicationException("There are no transitions to get a minimum m/z from");
            }

            // Example: product m/z values from 300.4 to 800.2 with the default buffer give 290
            // here after flooring, while GetMaxTransitionMz gives 811 after ceiling, so the range
            // rounds outward.
            double min_prod_mz = Transitions.Min(x => x.ProductMz) - buffer;

            if(round)
            {
                min_prod_mz = Math.Floor(min_prod_mz);
            }

            return min_prod_mz;
        }

        public double GetMaxTransitionMz(double buffer = TRANS_BUFFER_MZ, bool round = true)
        {
            if (Transitions.Count == 0)
            {
                throw new ApplicationException("There are no transitions to get a maximum m/z from");
            }

            // Mirror of GetMinTransitionMz: the buffer is added above the largest product m/z and
            // the result is rounded up.
            double max_prod_mz = Transitions.Max(x => x.ProductMz) + buffer;

            if (round)
            {
                max_prod_mz = Math.Ceiling(max_prod_mz);
            }

            return max_prod_mz;
        }

        public void AddTransition(Transition transition)
        {
            int num_timepoints = transition.RawIntensities.Length;
            // Transitions with no intensity points are dropped, so they never set NumTimePoints or
            // count toward the precursor.
            if (num_timepoints == 0) return;

            // Only the first accepted transition fixes the trace length; later ones of another
            // length are still added, and GetChromatograms rejects them when it checks each trace.
            if (NumTimePoints < 0)
            {
                NumTimePoints = num_timepoints;
            }

            // Repeats, as judged by ==, are skipped; each new transition marks the cached median
            // as stale.
            if (!Transitions.Any( x => x == transition ))
            {
                Transitions.Add(transition);
                _is_dirty = true;
            }
        }

        public double[,] GetChromatograms()
        {
            if (NumTimePoints < 0)
            {
                return Matrix.Create<double>(0, 0, 0);
            }
            else
            {
                // One row per transition in insertion order and one column per time point; any
                // trace whose length differs from NumTimePoints aborts with an exception naming
                // the compound and fragment.
                double[,] chroms = Matrix.Create<double>(Transitions.Count, NumTimePoints, 0);
                for (int r = 0; r < Transitions.Count; ++r)
                {
                    var transition = Transitions.ElementAt(r);
                    double[] trace = transition.RawIntensities;

                    if (trace.Length != NumTimePoints)
                    {
                        throw new ApplicationException(
                            String.Format("{0} has a transition {1} with #points {2} but expected {3} points",
                            CompoundName, transition.FragmentIon, trace.Length, NumTimePoints));
                    }
                    chroms.SetRow(r, trace);
                }

                return chroms;
            }
        }

        /// <summary>
        /// Starts true, so the first MedianRTMin read always computes the median.
        /// </summary>
        bool _is_dirty = true;
        double _rt_min = 0;
    }
}
