/*
 * Models one timed acquisition: a group of precursors isolated together. From them it derives
 * ranges for retention time, acquisition window, precursor m/z, isolation edges and transition
 * m/z. The constructor and AddPrecursor recompute all five ranges from the list, which overwrites
 * any window widened or isolation edges tightened before. Charge, polarity and FAIMS CV come from
 * the first precursor, so the list must stay non-empty for these and for the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class Acquisition
    {
        public List<Precursor> Precursors { get; } = new List<Precursor>();
        /// <summary>
        /// Keeps the caller's list, not a copy, so AddPrecursor also grows that list. An empty list
        /// is rejected because several properties read its first item.
        /// </summary>
        public Acquisition(List<Precursor> precursors, RefinementParams refinement_params)
        {
            if (precursors.Count == 0)
            {
                throw new ArgumentException("Number of precursors must be > 0");
            }
            Precursors = precursors;
            BaseAcquisitionWidthMin = refinement_params.AcquisitionWindowMin.Value;
            UpdateExtents();
        }

        public Acquisition(Precursor precursor, RefinementParams refinement_params) : this(new List<Precursor> { precursor }, refinement_params) { }

        /// <summary>
        /// The full acquisition width in minutes, centered on the retention-time range. For
        /// example, 2 min with precursors at 10 and 12 min gives a window from 9 to 13 min.
        /// </summary>
        private double BaseAcquisitionWidthMin { get; }
        public Extent AcquisitionWindowExtent { get; set; }
        public Extent RTExtent { get; set; }
        public Extent PrecMzExtent { get; set; }
        public Extent IsolationEdgeExtent { get; set; }
        public Extent TransitionMzExtent { get; set; }
        public void AddPrecursor(Precursor precursor)
        {
            Precursors.Add(precursor);
            UpdateExtents();
        }

        private void UpdateExtents()
        {
            RTExtent = GetRTExtent();
            AcquisitionWindowExtent = GetAcquisitionWindowExtent();
            PrecMzExtent = GetPrecursorMzExtent();
            IsolationEdgeExtent = GetIsolationEdges();
            TransitionMzExtent = GetTransitionMzExtent();
        }

        /// <summary>
        /// Replaces the edges with the precursor m/z range padded by half_isolation_width on each
        /// side, ignoring each precursor's own isolation range. For example, m/z 500 to 502 with
        /// 0.7 gives 499.3 to 502.7. A later AddPrecursor brings back the computed edges.
        /// </summary>
        public void TightenIsolationWindow(double half_isolation_width)
        {
            this.IsolationEdgeExtent = new Extent(PrecMzExtent.Min - half_isolation_width, PrecMzExtent.Max + half_isolation_width);
        }

        /// <summary>
        /// Joins the distinct protein names of all precursors with ';', in the set's enumeration
        /// order, so repeats appear once.
        /// </summary>
        public string Protein { get
            {
                HashSet<string> Proteins = new HashSet<string>();
                foreach (var precursor in Precursors)
                {
                    Proteins.Add(precursor.Protein);
                }
                StringBuilder pb = new StringBuilder();
                int i = 0;
                foreach (var protein in Proteins)
                {
                    if (i == 0)
                    {
                        pb.Append(protein);
                    } else
                    {
                        pb.Append(string.Format(";{0}", protein));
                    }
                    i++;
                }
                return pb.ToString();
            }
        }
        /// <summary>
        /// A single precursor is named by its compound name, wrapped in double quotes when it
        /// contains a comma. A group is named by its center and edge width, for example m/z
        /// 500.5000 Width 3.4000.
        /// </summary>
        public string Name { get {
                if (Precursors.Count == 1)
                {
                    string compoundName = Precursors.First().CompoundName;
                    return compoundName.Contains(',') ? string.Format("\"{0}\"", compoundName) : compoundName;
                }
                return string.Format("m/z {0:F4} Width {1:F4}", IsolationCenter, IsolationEdgeExtent.Max - IsolationEdgeExtent.Min);
        } }
        public double FAIMSCV { get
            {
                return Precursors.First().FAIMSCV;
            } }
        public int Z { get
            {
                return Precursors.First().Z;
            } }
        public double IsolationCenter { get
            {
                // A single precursor is centered on its own m/z. A group uses the midpoint of its
                // isolation edges, so 499.3 to 501.7 gives 500.5.
                if (Precursors.Count == 1)
                {
                    return Precursors.First().Mz;
                }
                return IsolationEdgeExtent.Min + IsolationEdgeExtent.Range / 2;
            } }
        public string Polarity { get
            {
                // Charge zero counts as positive.
                if (Precursors.First().Z >= 0)
                {
                    return "Positive";
                }
                return "Negative";
            }  }
        private Extent GetAcquisitionWindowExtent()
        {
            var rtExtent = GetRTExtent();
            return new Extent(rtExtent.Min - BaseAcquisitionWidthMin / 2, rtExtent.Max + BaseAcquisitionWidthMin / 2);
        }

        private Extent GetRTExtent()
        {
            double minRT = double.MaxValue, maxRT = double.MinValue;
            foreach (Precursor precursor in this.Precursors)
            {
                var prec_rt = precursor.MedianRTMin;
                minRT = Math.Min(minRT, prec_rt);
                maxRT = Math.Max(maxRT, prec_rt);
            }
            return new Extent(minRT, maxRT);
        }

        private Extent GetPrecursorMzExtent()
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (Precursor precursor in Precursors)
            {
                min = Math.Min(min, precursor.Mz);
                max = Math.Max(max, precursor.Mz);
            }
            return new Extent(min, max);
        }

        /// <summary>
        /// Each precursor's isolation range is an offset from its m/z, so m/z 500 with -0.7 to 0.7
        /// gives 499.3 to 500.7. If any precursor has no range, the whole result is null.
        /// </summary>
        private Extent GetIsolationEdges()
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (Precursor precursor in Precursors)
            {
                if (precursor.IsolationWidthExtent == null)
                {
                    return null;
                }
                min = Math.Min(min, precursor.Mz + precursor.IsolationWidthExtent.Min);
                max = Math.Max(max, precursor.Mz + precursor.IsolationWidthExtent.Max);
            }
            return new Extent(min, max);
        }

        /// <summary>
        /// Precursors with no transitions are skipped. If none has any, the extent stays at
        /// double.MaxValue to double.MinValue.
        /// </summary>
        private Extent GetTransitionMzExtent()
        {
            double min = double.MaxValue, max = double.MinValue;
            foreach (Precursor precursor in Precursors)
            {
                if (precursor.Transitions.Count > 0)
                {
                    min = Math.Min(min, precursor.GetMinTransitionMz(round: true));
                    max = Math.Max(max, precursor.GetMaxTransitionMz(round: true));
                }
            }
            return new Extent(min, max);
        }
    }
}
