/***

  TargetedDIA

***/

using System.Diagnostics;
using System;
using System.Collections.Generic;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Export;
using System.IO;
using RetentionTimeAlignment;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Interfaces;
using Brimerel.QUASANIX.Common.SignalProcessing;
using BrimerelFisher.CommonCore.Data.Business;
using Accord.Math;
using System.Security.AccessControl;
using Microsoft.VisualBasic;
using BrimerelFisher.CommonCore.Data;
using Range = BrimerelFisher.CommonCore.Data.Business.Range;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{   
    /// <summary>
    /// Static helpers for raw files whose DIA windows all share one width and sit back to back.
    /// They score each transition's chromatogram in its precursor's own window and the three
    /// windows on each side against the precursor's median trace. The scores are cached beside the
    /// raw file, then used to widen precursor isolation extents and to group precursors into
    /// acquisitions.
    /// </summary>
    public static class TargetedDIA
    {
        /// <summary>
        /// GetNonAlignmentDIAFilters keeps only DIA scan definitions whose isolation width is
        /// strictly between 0 and this value; wider or zero-width definitions are ignored.
        /// </summary>
        private const float MAX_DIA_ISOLATION_WIDTH = 8.0f;
        /// <summary>
        /// Extension of the per-raw-file cache of TDIAPrecursor scores; GetSerializedTDIAName puts
        /// it in place of the raw file's extension in the same folder.
        /// </summary>
        public const String TDIA_SERIALIZED_NAME_EXT = ".tdbin";

        //**********************************************************************
        // NumNeigborBins
        //
        //  Number of neighbor bins we will look at for each precursor transition.
        //  1 is a special value signifying that we have diagnostic ions and do not
        //  want to look for transitions in the neighboring bins.
        //**********************************************************************
        private const int NUM_NEIGHBOR_BINS = 3;

        //**********************************************************************
        // CenterBinIdx
        //
        //  This is the bin that in the transition it came from.
        //**********************************************************************
        private const int CENTER_BIN_IDX = 3;

        //**********************************************************************
        // NumNeigborSteps
        //
        //  The number of steps one must take to get from the far left neigbor to 
        //  the far right neighbor. This *always* 1 + 2 * NumNeigborBins, no matter if
        //  we are using diagnostic ions or not.
        //**********************************************************************
        private const int NUM_NEIGHBOR_STEPS = 7;

        /// <summary>
        /// Half-width in m/z of the product-ion range extracted per transition, so a ProductMz of
        /// 500.0 is read over 499.75 to 500.25 in each window.
        /// </summary>
        private const double FragTolerance = 0.25;
        /// <summary>
        /// Grid spacing for m/z values: ValidateMZBinSize snaps bin sizes to this value, a whole
        /// fraction of it or a whole multiple of it, and ConvertToOptimizedMZ rounds m/z up to a
        /// multiple of it.
        /// </summary>
        public const double OPT_DIA_SLOPE = 1.00045475;
        /// <summary>
        /// Offset that ConvertToOptimizedMZ adds after an m/z has been rounded up to a multiple of
        /// OPT_DIA_SLOPE.
        /// </summary>
        public const double OPT_DIA_INT = 0.4;


        //**********************************************************************
        // GetNameToPathMap()
        //**********************************************************************
        private static Dictionary<String, String> GetNameToPathMap(List<String> paths)
        {
            // Keys are bare file names with extension, so two paths sharing a file name in
            // different folders collapse to one entry and the later path wins.
            var m = new Dictionary<String, String>();
            foreach (var path in paths)
            {
                var name = System.IO.Path.GetFileName(path);
                m[name] = path;
            }
            return m;
        }

        //**********************************************************************
        // OrganizePrecursorsByFile()
        //**********************************************************************
        private static Dictionary<String, List<Precursor>> OrganizePrecursorsByFile(List<Precursor> precursors,
            List<String> full_raw_file_paths)
        {
            // Set up map from raw file name to path.
            var name2path = GetNameToPathMap(full_raw_file_paths);

            // Create our file to precursors map
            var file2precs = new Dictionary<string, List<Precursor>>();

            // Each precursor is looked up by its FileName, which must match a name taken from the
            // given paths; an unmatched name throws instead of being dropped. Groups are keyed by
            // full path so later steps can open the file directly.
            foreach (var prec in precursors)
            {
                var fname = prec.FileName;
                if (!name2path.ContainsKey(fname))
                {
                    throw new ApplicationException(String.Format(
                        "Could not find path {0} in map", fname));
                }
                var raw_file_path = name2path[fname];
                // A group list is created the first time a path is seen; precursors keep their
                // input order within it.
                if (!file2precs.ContainsKey(raw_file_path))
                {
                    file2precs[raw_file_path] = new List<Precursor>();
                }
                file2precs[raw_file_path].Add(prec);
            }
            return file2precs;
        }

        //**********************************************************************
        // GetDIAFilters()
        // 
        // Much borrowed code from RTAlignConsoleApp.TDIATransition.cs
        //**********************************************************************
        private static List<AlignmentScanDefinition> GetDIAFilters(string raw_file)
        {
            // The scan definitions come back as an unordered set; GetNonAlignmentDIAFilters then
            // removes unusable widths and sorts them, and the window indexing elsewhere in this
            // class relies on that order.
            var dia_filters = FindScanFilters.FindDIAFilters(raw_file,
                new RetentionTimeAlignment.ControlParams(
                    newTolerance: 0.250125f, // a relatively tight tolerance for raw data
                    newMinDeltaMass: 0.00f,
                    newBinsPerDalton: 9
                ));
            return GetNonAlignmentDIAFilters(dia_filters);
        }

        //**********************************************************************
        // GetNonAlignmentDIAFilters()
        //**********************************************************************
        private static List<AlignmentScanDefinition> GetNonAlignmentDIAFilters(HashSet<AlignmentScanDefinition> all_dia_filters)
        {
            // Only choose valid DIA scan filters
            var dia_filters = new HashSet<AlignmentScanDefinition>();
            foreach (var s in all_dia_filters)
            {
                // Keeps only widths in the open interval from 0 to MAX_DIA_ISOLATION_WIDTH; a
                // width of 4.0 passes, while 0 or 8.0 are skipped.
                if (!(s.IsolationWidth < MAX_DIA_ISOLATION_WIDTH && s.IsolationWidth > 0f))
                    continue;
                dia_filters.Add(s);
            }

            // The FindScanFilters ordering is completely random, since it's a hashset operation.
            // Force the ordering with a precursor sort.
            var dia_filters_list = dia_filters.ToList().OrderBy(x => x.PrecursorMz).ToList();
            // Ascending PrecursorMz order lets list position stand for window position:
            // AreTDIAFilters compares consecutive entries, and CreateTDIAPrecursor reaches
            // neighbor windows by adding an offset to an index.
            return dia_filters_list;
        }

        //**********************************************************************
        // AreAllFilesTDIA()
        //
        //  Check that all files have the same DIA filters.
        //  Only used in the optimization step, so we don't expect out-of-scope files.
        //**********************************************************************
        public static bool AreAllFilesTDIA(AlignmentInfo info)
        {
            // Every raw file's DIA definitions must pass the same width and spacing test. One
            // failing file makes the result false, and an empty map gives true.
            foreach (var scan_def in info.RawFileToScanDefs.Values)
            {
                var filters = GetNonAlignmentDIAFilters(scan_def.DIA);
                var is_dia = AreTDIAFilters(filters);
                if (!is_dia)
                    return false;
            }
            return true;
        }

        //**********************************************************************
        // DIAInfo (private class)
        //
        //  Determines all the DIA information for a particular Raw file.
        //**********************************************************************
        private class DIAInfo
        {
            /// <summary>
            /// Width of the first window, taken as the width of all of them since AreTDIAFilters
            /// demands equal widths.
            /// </summary>
            public float IsolationWidth { get; }
            /// <summary>
            /// WindowCenters and ScanFilters are parallel arrays in ascending center order, so
            /// index i names the same window in both.
            /// </summary>
            public float[] WindowCenters { get; }
            public String[] ScanFilters { get; }
            /// <summary>
            /// Lookups in both directions between a filter string and its window index. If two
            /// windows shared a filter string, FilterToIndex would keep the later index while
            /// IndexToFilter keeps both.
            /// </summary>
            public Dictionary<String, int> FilterToIndex { get; } = new Dictionary<string, int>();
            public Dictionary<int, String> IndexToFilter { get; } = new Dictionary<int, string>();

            public DIAInfo(float isolationWidth, float[] windowCenters, String[] scan_filters)
            {
                IsolationWidth = isolationWidth;
                WindowCenters = windowCenters;
                ScanFilters = scan_filters;

                // Fills both maps from the sorted ScanFilters array, so index 0 is the lowest-m/z
                // window.
                for (int i = 0; i < ScanFilters.Length; i++)
                {
                    FilterToIndex[ScanFilters[i]] = i;
                    IndexToFilter[i] = ScanFilters[i];
                }
            }
        }

        //**********************************************************************
        // GetDIAInfo()
        // 
        //  Get the DIA information for a file.
        //**********************************************************************
        private static DIAInfo GetDIAInfo(string raw_file)
        {
            // Filters arrive sorted by center m/z, so the centers and filter strings built from
            // them line up index for index.
            var filters = GetDIAFilters(raw_file);
            var centers = filters.Select(x => x.PrecursorMz).ToArray();
            // First() throws if no definition survived filtering, so callers must only pass files
            // that carry usable DIA scans.
            var isolationWidth = filters.First().IsolationWidth;
            var scan_filters = filters.Select(x => x.ScanFilter).ToArray();
            return new DIAInfo(isolationWidth, centers, scan_filters);
        }

        //**********************************************************************
        // GetScanFilterForPrec()
        //
        // Given a precursor, return its corresponding scan filter.
        //**********************************************************************
        private static String GetScanFilterForPrec(Precursor precursor,
            DIAInfo dia_info)
        {
            // Windows are tested in ascending order against a closed range of center plus or minus
            // half the width, so a precursor on a shared edge goes to the lower window. With width
            // 4 and centers 500 and 504, an m/z of 502 returns the first filter. String.Empty
            // means no window covers the precursor.
            var halfIso = dia_info.IsolationWidth / 2.0;
            for (int i = 0; i < dia_info.WindowCenters.Length; ++i)
            {
                var win = dia_info.WindowCenters[i];
                if (precursor.Mz >= win - halfIso &&
                    precursor.Mz <= win + halfIso)
                {
                    return dia_info.ScanFilters[i];
                }
            }
            return String.Empty;
        }
        
        //**********************************************************************
        // class PrecExtractInfo
        //**********************************************************************
        private class PrecExtractInfo
        {
            /// <summary>
            /// Scan filter of the precursor's own window and the scan range covered by its median
            /// trace; CreateTDIAPrecursor reuses this one scan range for every neighbor window.
            /// </summary>
            public String Filter { get; }
            public int FirstIndex { get; }
            public int LastIndex { get; }
            public PrecExtractInfo(String filter, int firstIndex, int lastIndex)
            {
                Filter = filter;
                FirstIndex = firstIndex;
                LastIndex = lastIndex;
            }
        }

        //**********************************************************************
        // GetPrecExtractInfo()
        //
        // For each precursor, find:
        //   (1) The scan filter associated with the precursor.
        //   (2) Min and max scan indices associated with RT
        //**********************************************************************
        private static List<Tuple<Precursor, PrecExtractInfo>> GetPrecExtractInfo(string raw_file,
            DIAInfo dia_info,
            List<Precursor> precs, RefinementParams refinement_params)
        {
            // The opened file is only used here to turn retention times into scan numbers for each
            // precursor.
            using IRawDataPlus rf = Utilities.OpenRawFile(raw_file);
            var pains = new List<Tuple<Precursor, PrecExtractInfo>>();
            foreach (var prec in precs)
            {
                // Scan range spanned by the median trace
                var start_rt = prec.MedianTrace[0, 0];
                var end_rt = prec.MedianTrace[prec.MedianTrace.Rows() - 1, 0];
                var firstIdx = rf.ScanNumberFromRetentionTime(start_rt);
                // The last scan index is one past the scan matched to the final trace time, which
                // widens the extraction by one scan at its end.
                var lastIdx = rf.ScanNumberFromRetentionTime(end_rt) + 1;

                // Precursors outside every window are left out of the result, so they never
                // receive a TDIAPrecursor.
                var filter = GetScanFilterForPrec(prec, dia_info);
                if (filter.IsNullOrEmpty())
                    continue;

                pains.Add(new Tuple<Precursor, PrecExtractInfo>(prec, new PrecExtractInfo(filter, firstIdx, lastIdx)));
            }
            return pains;
        }

        //**********************************************************************
        // IsDIAFile()
        //
        //  Return true if we detect DIA scans and they're not empty.
        //**********************************************************************
        public static bool IsDIAFile(String raw_file)
        {
            // Applies the same width and spacing test as AreAllFilesTDIA, here to a single file
            // read from disk.
            var scan_defs = GetDIAFilters(raw_file);
            return AreTDIAFilters(scan_defs);
        }

        //**********************************************************************
        // AreTDIAFilters()
        //
        //  Given a list of AlignmentScanDefinition(s), return true if:
        //
        //    (1) All the isolation windows are the same size.
        //    (2) The windows are placed such that each is offset by one isolation
        //        width
        //**********************************************************************
        public static bool AreTDIAFilters(List<AlignmentScanDefinition> dia_filters)
        {
            // Make sure there's at least one scan filter
            if (dia_filters.Count == 0)
                return false;

            // Make sure all are same width
            var first_width = dia_filters.First().IsolationWidth;
            // Every width must match the first within 0.01; widths 4.00 and 4.005 pass together,
            // while 4.0 and 4.5 do not.
            var all_same_width = dia_filters.All(x => Utilities.NearlyEqual(first_width, x.IsolationWidth, 0.01));
            if (!all_same_width)
                return false;

            // Make sure that neighbors are place adjacent to each other
            var precs = dia_filters;
            // Consecutive centers must each be one width apart, which needs the list sorted by
            // PrecursorMz as GetNonAlignmentDIAFilters returns it. With width 4, centers 500, 504,
            // 508 pass, while 500, 504, 509 fail.
            var neighbor_delta_mzs = new List<double>();
            for (int i = 1; i < precs.Count; ++i)
            {
                neighbor_delta_mzs.Add(precs[i].PrecursorMz - precs[i - 1].PrecursorMz);
            }
            // A single filter yields no differences, and All over an empty list is true, so one
            // window alone counts as targeted DIA.
            bool adjacentWidthsOk = neighbor_delta_mzs.All(x => Utilities.NearlyEqual(first_width, x, 0.01));
            return adjacentWidthsOk;
        }

        //**********************************************************************
        // VectorOffset()
        //
        // Find the index of vec1 that maximizes the similarity between vec1
        // and vec2. We use the beginning of vec1. It's arbitrary - but it gives
        // us two starting points, near the beginning and the end. 
        //
        // The return value r satisfies this:
        //
        //   (vec1[r + j], vec2[j]) is the tightest correspondence  between vectors
        //
        //  Intuatively, r can be considered a lag in the index.
        //**********************************************************************
        public static int VectorOffset(double[] vec1, double[] vec2)
        {
            // The distances returned by SquaredDiff from the signal-processing library are
            // searched for their smallest value; the code treats the entry at index vec2.Length -
            // 1 as zero lag.
            var distances = Convolution.SquaredDiff(vec1, vec2);
            var length = vec2.Length - 1;
            int idx_of_min = distances.ArgMin();
            // Subtracting vec2.Length - 1 turns the array index into a signed lag. With vec2 of 5
            // points, a minimum at index 6 gives offset 2, and one at index 1 gives offset -3.
            int offset = idx_of_min - length;
            return offset;
        }

        //**********************************************************************
        // GetSubVectors()
        //
        // Given vectors and offset, return an approporate pair of vectors.
        // (We think the math we use can be expressed clearer with [start:end]
        // notation from Python).
        //**********************************************************************
        public static void GetSubVectors(double[] vec1, double[] vec2, int offset,
            out double[] vec1_new, out double[] vec2_new)
        {
            // The end index is clamped to vec1's length so both outputs come out equally long;
            // with vec1 of 10 values, vec2 of 6 and offset 3, end_idx is min(9, 10) = 9.
            var end_idx = Math.Min(vec2.Length + offset, vec1.Length);
            vec1_new = vec1.Get(offset, end_idx);
            // vec2 contributes the same number of values from its start, so pair k links
            // vec1[offset + k] with vec2[k].
            vec2_new = vec2.Get(0, vec1_new.Length);
        }

        //**********************************************************************
        // GetSerializedTDIAName()
        //**********************************************************************
        public static String GetSerializedTDIAName(String raw_file_path)
        {
            // Builds the cache path beside the raw file, so run1.raw maps to run1.tdbin in the
            // same folder.
            return Path.GetDirectoryName(raw_file_path) + Path.DirectorySeparatorChar +
                Path.GetFileNameWithoutExtension(raw_file_path) + TDIA_SERIALIZED_NAME_EXT;
        }

        //**********************************************************************
        // GetTDIAPrecursorName()
        //
        // Consruct the name we use for identifying if it's a previously
        // created TDIAPrecursor.
        //**********************************************************************
        public static String GetTDIAPrecursorName(Precursor prec)
        {
            // The key is compound name and charge joined by an underscore, so a compound at charge
            // 2 becomes NAME_2; precursors sharing both values share one cache entry.
            return String.Format("{0}_{1}", prec.CompoundName, prec.Z);
        }

        //**********************************************************************
        // TDIAHasPrecTransitions
        //
        //  Make sure that a TDIA precursor has:
        //
        //      (1) The same number of transitions as the precursor
        //
        //      (2) The same transitions (as determined by UniqueName.
        //**********************************************************************
        public static bool TDIAHasPrecTransitions(Precursor prec,
            TDIAPrecursor tdia_prec)
        {
            // Make sure we have same number of elements
            if (prec.Transitions.Count != tdia_prec.TransitionsMZ.Length)
            {
                // A different transition count means the cached scores do not fit this precursor,
                // so it must be recomputed.
                return false;
            }

            // Get a set of the precursor transitions mz
            var prec_mzs = prec.Transitions.Select(x => x.ProductMz).ToArray();

            // For each transition mz in prec, check if it's in our tdia_prec collection
            for (int i = 0; i < prec.Transitions.Count; ++i)
            {
                // Each product m/z is cast to float before the lookup, matching the float centers
                // that CreateTDIAPrecursor stores.
                if (!tdia_prec.ContainsTransMZ((float)prec.Transitions[i].ProductMz))
                    return false;
            }
            return true;
        }

        //**********************************************************************
        // GetAlignedVectors()
        //
        // Given two sets of vectors and two paired vectors, return
        // the new paired vectors such that the new paired vectors
        // *lag* the former.  In otherwords, vec1_new[0] matches
        // vec2_new[0], but it may be the case that vec1[r] matches
        // vec2[0], and vec1[r] is the closest equivalent to vec2[0] (for some
        // r).
        //
        // Here which vectors "lag" is determined by the offset given by:
        //      <offset> = VectorOffset(xvec1, xvec2)
        //  And:
        //    if offset is positive, the new vectors lag <vec1>
        //    otherwise, they lag <vec2>
        //
        // Set length of new vectors to be as large as possible while keeping
        // same length. Return the offset.
        //**********************************************************************
        public static Int32 GetAlignedVectors(double[] xvec1, double[] xvec2,
            double[] yvec1, double[] yvec2, out double[] vec1_new, out double[] vec2_new)
        {
            // The lag is found on the x vectors and then applied to the y vectors. In
            // CreateTDIAPrecursor these are times and intensities, so both y outputs cover
            // matching times.
            var offset = VectorOffset(xvec1, xvec2);
            // A positive lag trims the start of yvec1. Zero or a negative lag trims yvec2 by
            // -offset and swaps the out arguments, so vec1_new still comes from yvec1. With offset
            // -2, yvec2 starts at index 2 and pairs with yvec1 from index 0.
            if (offset > 0)
            {
                // vec1 lags vec2
                GetSubVectors(yvec1, yvec2, offset, out vec1_new, out vec2_new);
            }
            else
            {
                // vec2 lags vec1
                GetSubVectors(yvec2, yvec1, -offset, out vec2_new, out vec1_new);
            }
            // The offset is returned for callers; CreateTDIAPrecursor does not use it.
            return offset;
        }

        //**********************************************************************
        // CreateTDIAPrecursor()
        //
        // Given a raw file, a precursor, and extraction information, create
        // a TDIAPrecursor.
        //**********************************************************************
        static private TDIAPrecursor CreateTDIAPrecursor(IRawDataPlus rf, Precursor prec, PrecExtractInfo extract, DIAInfo dia_info, double lc_peak_width_min)
        {
            // Gather information from all of our neighbor windows.
            var prec_filter = extract.Filter;

            // Index of the precursor's own window; neighbors are offset from it
            int prec_filter_col_idx = dia_info.FilterToIndex[prec_filter];

            // Times and intensities of the precursor's median trace
            var ch_times = prec.MedianTrace.GetColumn(0);
            // Column 0 of MedianTrace holds times and column 1 holds intensities; both are
            // compared against every chromatogram extracted for this precursor.
            var ch_ints = prec.MedianTrace.GetColumn(1);

            // We construct a matrix for each transition.
            var correlations = Matrix.Create(prec.Transitions.Count,
                NUM_NEIGHBOR_STEPS, 0.0f);
            // Both matrices have one row per transition and one column per window position, where
            // column c holds neighbor offset c - 3; column 3 is the precursor's own window.
            var areas = Matrix.Create(correlations.Rows(), correlations.Columns(), (float)0.0);
            // Product m/z of each transition, in the same row order as the matrices.
            var centers = Vector.Create(prec.Transitions.Count, (float)0.0);

            // Nothing to compute without raw times
            var raw_times = prec.Transitions.First().RawTimesMin;
            // Only the first transition's raw times are checked. When they are empty the method
            // returns null, and SetNeighborInformation skips the precursor.
            if (raw_times.Length == 0)
                return null;

            // PERF: We seem to have a lot of redundant computation here. Many retention
            //       windows involve the same filter.
            for (int i = 0; i < prec.Transitions.Count; ++i)
            {
                var trans = prec.Transitions[i];
                centers[i] = (float)trans.ProductMz;
                // Offsets run from -3 to +3 windows around the precursor's own window, giving
                // seven columns.
                for (int neighbor = -NUM_NEIGHBOR_BINS; neighbor <= NUM_NEIGHBOR_BINS; ++neighbor)
                {
                    // Windows are sorted and spaced one width apart, so adding the offset to the
                    // precursor's window index reaches the window that many widths away in m/z.
                    int neighbor_idx = prec_filter_col_idx + neighbor;
                    var corr = 0.0;
                    double area = 0.0;
                    // Offsets that fall past either end of the window list leave correlation and
                    // area at zero; a precursor in window index 1 gets zeros in columns 0 and 1.
                    if (neighbor_idx >= 0 && neighbor_idx < dia_info.FilterToIndex.Count)
                    {
                        // Get the scan filter of the neighbor to the original Q1 isolation-center window
                        var neighbor_filter = dia_info.IndexToFilter[neighbor_idx];

                        // Get the chromatogram
                        var chromSettings = new ChromSettings(neighbor_filter, new Range(trans.ProductMz - FragTolerance, trans.ProductMz + FragTolerance));
                        // Extracts one chromatogram over the precursor's scan range from the
                        // neighbor window's scans, within FragTolerance of the product m/z; index
                        // 0 of the result arrays holds that single trace.
                        var chrom_data = rf.GetChromatogramData(new IChromatogramSettings[] { chromSettings }, extract.FirstIndex, extract.LastIndex);
                        double[] pxs, pys;
                        // Aligns the median trace's times with the chromatogram's times, then
                        // pairs the intensities over the overlapping stretch.
                        GetAlignedVectors(ch_times, chrom_data.PositionsArray[0],
                            ch_ints, chrom_data.IntensitiesArray[0],
                            out pxs, out pys);

                        // An empty overlap leaves both scores at zero instead of computing a
                        // correlation on no points.
                        if (pxs.Length != 0)
                        {
                            // The correlation compares the aligned median-trace intensities with
                            // the extracted ones. The area is the plain sum of the extracted
                            // intensities over the aligned points, not a time-weighted integral.
                            corr = Metrics.Correlation(pxs, pys);
                            area = pys.Sum();
                        }
                    }
                    // The offset is shifted by NUM_NEIGHBOR_BINS to a column from 0 to 6, and the
                    // values are stored as float.
                    correlations[i, neighbor + NUM_NEIGHBOR_BINS] = (float)corr;
                    areas[i, neighbor + NUM_NEIGHBOR_BINS] = (float)area;
                }
            }
            // The file's isolation width is stored with the scores so SetPrecursorIsolationExtents
            // can turn window steps back into m/z.
            return new TDIAPrecursor(GetTDIAPrecursorName(prec), centers, dia_info.IsolationWidth, correlations, areas);
        }

        //**********************************************************************
        // SetNeighborInformation()
        // 
        // For each file in our refinement parameters, get the Precursors. Use
        // this information to create TDIAPrecursor that give us information about
        // the neighborhood.
        //
        // What does it mean to compute the correlation information? We will process
        // each transition by looking at its own window for the precursor and
        // the neighboring windows. So for a transition we will get 6 neighbor
        // windows (assuming no diagnostic ions).
        // 
        // Caveats:
        //
        //   Assumes that all files will have the same precursor Q1 windows structured
        //   the same way. Why? Because the NeighborInformation is stored on the basis
        //   of a Precursor, so the Precursor is not attached to a specific file. Basically
        //   you can't use this for an arbitrary group of files.
        //
        //  If it hasn't successfully computed for a window, the correlation and
        //  area will stay at zero. It's up to the user to use ClearNeighborInformation 
        //  if some Raw Files haven't been processed but others have.
        //**********************************************************************
        public static List<Precursor> SetNeighborInformation(List<Precursor> precursors,
             RefinementParams refinement_params,  IProgressReporter progress_reporter)
        {
            // Points to the full paths for each Raw File
            var full_raw_file_paths = refinement_params.RawFiles.Files;

            // New list containing all precursors that are TDIA
            var new_precs = new List<Precursor>();

            // Just skip this step if not targeted DIA
            if (!refinement_params.AreAllFilesTDIA)
                return new_precs;

            // Map raw file name to precursors
            var file2precs = OrganizePrecursorsByFile(precursors, full_raw_file_paths);

            // Iterate over each raw file
            double pfx = 0.0;
            // pfx and pfx_max count files for the status text; tot and tot_max count precursors
            // across all files for the percentage bar.
            double pfx_max = file2precs.Count;
            double tot = 0.0;
            double tot_max = precursors.Count;
            // Each raw file is handled on its own because window layouts are read per file.
            foreach (var prec_entry in file2precs)
            {
                // Raw file and its precs
                var raw_file_path = prec_entry.Key;
                var precs = prec_entry.Value;

                // Set up status bar update
                progress_reporter.SetProgressTextMessage(String.Format(
                    "Calculating TDIA Metadata: Raw File {0} / {1}",
                    ++pfx, pfx_max));

                // Check if we need to do anything for these precursors, if so do it
                var should_compute_info = precs.All(x => x.TDIAPrecursor == null);
                // Work happens only when none of this file's precursors has a TDIAPrecursor yet.
                // If any already has one, the whole file is skipped and none of its precursors are
                // added to the returned list.
                if (should_compute_info)
                {
                    // Check if we've computed / serialized this information previously
                    var serial_tdia_path = GetSerializedTDIAName(raw_file_path);
                    TDIAFile tdia_file = null;
                    // GetSerializedTDIAName applied to the already converted path replaces .tdbin
                    // with .tdbin, so this tests the same cache file that is loaded next.
                    if (File.Exists(GetSerializedTDIAName(serial_tdia_path)))
                    {
                        // Loading an existing cache lets matching precursors skip chromatogram
                        // extraction below.
                        tdia_file = new TDIAFile(serial_tdia_path);
                    }

                    // For snappiness, go ahead and gather DIA information
                    var dia_info = GetDIAInfo(raw_file_path);

                    // Extract the needed information
                    var pains = GetPrecExtractInfo(raw_file_path, dia_info, precs, refinement_params);

                    // NOTE: To support IRawData interface, we can't use static-level
                    //       call for reading information. We will open the file once
                    //       here, and then pass it to context requiring the file so
                    //       we avoid multiple file IO.
                    using IRawDataPlus rf = Utilities.OpenRawFile(raw_file_path);
                    // Collects every score set used in this pass, whether loaded or computed, for
                    // rewriting the cache.
                    var tdia_precs = new List<TDIAPrecursor>();
                    foreach (var pain in pains)
                    {
                        // Cancelling stops this file's loop, but the scores gathered so far are
                        // still written to the cache below; the outer loop then stops too.
                        if (progress_reporter.IsCanceled)
                        {
                            break;
                        }
                        // The percentage is taken before the current precursor is counted, so 50
                        // done out of 200 reports 25.
                        var pct_complete = (tot/tot_max) * 100.0;
                        progress_reporter.SetProgressAmount((int)pct_complete);
                        tot++;

                        // Gather information
                        var prec = pain.Item1;
                        var extract = pain.Item2;
                        var tdia_prec_name = GetTDIAPrecursorName(prec);

                        // See if we already have a cached TDIAPrecursor. Make sure it:
                        //   (1) Contains the same transitions as precursor
                        TDIAPrecursor tdia_prec = null;
                        // A cached entry is reused only if its name matches and it holds exactly
                        // this precursor's product m/z values; otherwise the scores are
                        // recomputed.
                        if (tdia_file != null &&
                            tdia_file.NameToPrecursor.ContainsKey(tdia_prec_name) &&
                            TDIAHasPrecTransitions(prec, tdia_file.NameToPrecursor[tdia_prec_name]))
                        {
                            tdia_prec = tdia_file.NameToPrecursor[tdia_prec_name];
                        }

                        // Create one if we didn't load it from cache
                        if (tdia_prec == null)
                        {
                            // Computes the scores from the already opened raw file, reading
                            // chromatograms for all in-range window positions of each transition.
                            tdia_prec = CreateTDIAPrecursor(rf, prec, extract, dia_info, refinement_params.LCPeakWidthSec.Value);
                        }

                        // Update information if it got made
                        if (tdia_prec != null)
                        {
                            // Only precursors with scores are attached and returned; a null result
                            // leaves the precursor's TDIAPrecursor unset.
                            prec.TDIAPrecursor = tdia_prec;
                            tdia_precs.Add(tdia_prec);
                            new_precs.Add(prec);
                        }
                    }

                    // Serialize the file
                    tdia_file = new TDIAFile(tdia_precs);
                    tdia_file.SerializeToBinary(serial_tdia_path);
                }

                // Update status bar, check cancellation
                if (progress_reporter.IsCanceled)
                {
                    // Stops before further files once cancelled; files already finished keep their
                    // results.
                    break;
                }
            }

            // Update status bar
            progress_reporter.SetProgressAmount(100);

            // Returns only the precursors that received scores in this call, not those that
            // already had them.
            return new_precs;
            }

        //**********************************************************************
        // ShouldComputeInfo()
        // 
        // For a set of precursors, return true if we should compute DIA info.
        // No fancy business logic here - compute if empty.
        //**********************************************************************
        public static bool ShouldComputeInfo(List<Precursor> precursors)
        {
            // An empty list also returns true, since All over no items is true.
            return precursors.All(x => x.TDIAPrecursor == null);
        }

        //**********************************************************************
        // IndexToWindowPosition()
        //
        // Construct mapping from index to position. Depends on the idea
        // that we have a constant number of windows on either side,
        // and the center window created by the experiment.
        //**********************************************************************
        public static int IndexToWindowPosition(int index)
        {
            // If it's zero, return the center
            if (index == 0)
                return CENTER_BIN_IDX;
            // Otherwise return the index. We use -(CENTER_BIN_IDX) and +(CENTER_BIN_IDX)
            // because it follows the pattern we used for consructing <CorrelationDict> and
            // <AreasDict>, but it's weird.
            else
            {
                // Coordinate system:
                //    neighbor_idx3  x  neighbor_idx 2  x neighbor_idx 1  Start with x^(1/2)
                var idx_to_lin = index / 2.0;
                // Half the index, rounded up, gives the distance from the center. An odd index
                // lands right of it and an even one left, so indices 0 to 6 map to positions 3, 4,
                // 2, 5, 1, 6, 0.
                var idx_to_ceil = Math.Ceiling(idx_to_lin);
                // Equality with the ceiling means the index was even, which gives a left-side
                // position; index 4 gives 2.0, so the position is 3 - 2 = 1.
                if (idx_to_lin == idx_to_ceil)
                {
                    // Equally likely to be that on the left as it is ont the right
                    return CENTER_BIN_IDX - (int)idx_to_ceil;
                }
                else
                {
                    // Equally likely to be that an the right as it is on the left
                    return CENTER_BIN_IDX + (int)idx_to_ceil;
                }
            }
        }

        //**********************************************************************
        // ValidateMZBinSize()
        //
        // Prevent a non-sensical m/z bin size (or unacceptably large).
        // Quantize to multiple of OPT_DIA_SLOPE if it's close.
        //**********************************************************************
        public static double ValidateMZBinSize(double mzBinSize)
        {
            // Check non-sensical mz bin size
            if (mzBinSize <= 0.0)
            {
                // Zero or negative sizes are rejected before any division by them.
                throw new Exception("MZBinSize must be > 0");
            }

            // Is the bin size smaller than the optimal DIA bin size?
            if (mzBinSize < OPT_DIA_SLOPE)
            {
                // Below OPT_DIA_SLOPE the size snaps to the nearest whole fraction of it: 0.5
                // gives a ratio of about 2.0009, which rounds to 2 and returns about 0.5002.
                var num_bins_from_opt = Utilities.RoundToClosestInteger(OPT_DIA_SLOPE / mzBinSize);
                return OPT_DIA_SLOPE / num_bins_from_opt;
            }

            // Otherwise, we have to be close to a multiple of the min mz bin size
            var num_opt_mults_from_bin = Utilities.RoundToClosestInteger(mzBinSize / OPT_DIA_SLOPE);
            // Otherwise the size snaps to the nearest whole multiple: 2.1 gives about 2.099, which
            // rounds to 2 and returns about 2.0009, while 4.0 returns about 4.0018.
            return num_opt_mults_from_bin * OPT_DIA_SLOPE;
        }
        
        //**********************************************************************
        // ConvertToOptimizedMZ()
        //
        // It seems like mz has to be a multiple of OPT_DIA_SLOPE, give or take.
        // We found that if we add OPT_DIA_INT, mapping the mz is much tighter
        // to an optimized one.
        //**********************************************************************
        public static double ConvertToOptimizedMZ(double mz)
        {
            // Rounds up to the next multiple of OPT_DIA_SLOPE and then adds OPT_DIA_INT, so the
            // result always lies above mz: 500.0 divides to about 499.77, rounds up to 500 and
            // returns about 500.627.
            return Math.Ceiling(mz / OPT_DIA_SLOPE) * OPT_DIA_SLOPE + OPT_DIA_INT;
        }

        //**********************************************************************
        // SetPrecursorIsolationExtents()
        //
        // Find the extent of each precursor's isolation window, given its
        // TDIAPrecursor.
        //
        // The input precursors <precursors> are expect to have their 
        // TDIAPrecursor entry already set (via SetNeighborInformation).
        //
        // The output is updates to each item in <precursors> which has a 
        // TDIAPrecursor of its IsolationWidth re-evaluated.
        //**********************************************************************
        public static void SetPrecursorIsolationExtents(List<Precursor> precursors, RefinementParams refinement_params)
        {
            // For each Precursor, update its isolation extent if it has
            // a TDIAPrecursor entry.
            foreach (var prec in precursors)
            {
                // Precursors without scores keep their existing IsolationWidthExtent.
                if (prec.TDIAPrecursor != null)
                {
                    var tdia_prec = prec.TDIAPrecursor;

                    // Set up variables, defaults
                    var left_dist = CENTER_BIN_IDX;
                    // Both sides start at the center position 3, which means no widening; they
                    // move outward only when a window on that side passes the good-transition
                    // test.
                    var right_dist = CENTER_BIN_IDX;

                    var saw_left = false;
                    // saw_left and saw_right record that some window on that side failed the test.
                    // Once both are set, a further failed window ends the loop over windows, so the
                    // windows further out are not checked.
                    var saw_right = false;

                    // For each offset on either side (excluding the center), check to see if
                    // there are sufficient transtion signals.
                    for (int neighbor_idx = 1; neighbor_idx < NUM_NEIGHBOR_STEPS; ++neighbor_idx)
                    {
                        // This is the map to the actual position used 
                        var actual_win_pos = IndexToWindowPosition(neighbor_idx);
                        // A fresh set for each window counts the distinct transitions judged good
                        // for that window only.
                        var goodTransSet = new HashSet<int>();

                        // Get each transition metric, verify it corresponds to a transition
                        // in the Precursor, and then get its corresponding index to read
                        // from the correlations and areas.
                        foreach (var tm in prec.TransitionMetrics)
                        {
                            var transition = tm.Transition;
                            // Finds this transition's row in the score matrices by its product
                            // m/z; a negative result means the scores lack it, and refinement
                            // stops with an exception.
                            var tdia_trans_idx = tdia_prec.TransMZToIndex(transition.ProductMz);

                            // Make sure that the transition is actually present in the TDiAPrecursor object.
                            if (tdia_trans_idx < 0)
                            {
                                throw new ApplicationException(String.Format(
                                    "TDIAPrecursor for {0} did not have Transition for ProductMz {1}",
                                    prec.CompoundName,
                                    transition.ProductMz));
                            }

                            // Only good transitions are considered
                            if (refinement_params.IsGoodTransition(tm))
                            {
                                // Decide if this transition is "Good"
                                var transBackground = Math.Max(1f, tdia_prec.Areas[tdia_trans_idx, CENTER_BIN_IDX]);
                                // Signal to background is the area at the window's column
                                // actual_win_pos over the area in center column 3, with the center
                                // floored at 1 to avoid dividing by zero; a center of 200 and a
                                // neighbor of 50 give 0.25.
                                var transSB = tdia_prec.Areas[tdia_trans_idx, actual_win_pos] / transBackground;
                                // A ratio below MinSignalToBackground means the transition shows
                                // little signal in that window, so it counts as good.
                                if (transSB < refinement_params.MinSignalToBackground.Value)
                                {
                                    goodTransSet.Add(tdia_trans_idx);
                                }
                                else
                                {
                                    // decide if the positions are "Good" enough to ignore the transition as detrimental
                                    var transCorr = tdia_prec.Correlations[tdia_trans_idx, actual_win_pos];
                                    // A strong signal still counts as good on the right side if it
                                    // follows the median trace closely enough; on the left, a
                                    // strong signal always leaves the transition out.
                                    if (actual_win_pos > CENTER_BIN_IDX && transCorr > refinement_params.MinTimeCorrelation.Value)
                                    {
                                        goodTransSet.Add(tdia_trans_idx);
                                    }
                                }
                            }
                        }
                        // Decide if our goodTransSet has sufficient size
                        if (goodTransSet.Count < refinement_params.MinGoodTransitions.Value)
                        {
                            // on or both sides are bad 
                            if (saw_left && saw_right)
                                break;
                            // Check right
                            if (actual_win_pos > CENTER_BIN_IDX)
                            {
                                // The size check runs once every transition of the window has
                                // been judged, so a window fails only if it has too few good ones.
                                saw_right = true;
                            }
                            // Check left
                            else
                            {
                                saw_left = true;
                            }
                        }
                        else
                        {
                            // We are still in the good zone
                            if (actual_win_pos > CENTER_BIN_IDX)
                                right_dist = Math.Max(right_dist, actual_win_pos);
                            else
                                left_dist = Math.Min(left_dist, actual_win_pos);
                        }
                    }

                    // We have decided which fractional positions are in the correct range,
                    // Start with the center (m/z) width of the TDIAPrecursor isolation range.
                    var tdia_range = ValidateMZBinSize(tdia_prec.IsolationWidth);
                    // The quantized width sets a base extent of half a window on each side of the
                    // precursor; an isolation width of 4.0 becomes about 4.0018, so the base runs
                    // from about -2.0009 to +2.0009.
                    var tdia_left_isolation = -tdia_range / 2.0;
                    var tdia_right_isolation = tdia_range / 2.0;

                    // Since we started indexing at 3 on either side when checking each
                    // window from 1-7, we have to normalize these values to get offsets
                    left_dist -= CENTER_BIN_IDX;
                    // After 3 is subtracted, left_dist is zero or negative and right_dist is zero
                    // or positive, each counting whole windows beyond the center.
                    right_dist -= CENTER_BIN_IDX;

                    // Offset those isolation limits by the quantized amount
                    tdia_left_isolation += (left_dist * tdia_range);
                    // Each side moves out by whole windows. A left position of 2 and a right
                    // position of 5 give -1 and 2, so with width 4.0018 the extent runs from about
                    // -6.003 to +10.005.
                    tdia_right_isolation += (right_dist * tdia_range);

                    // Then we can finalize the results.
                    prec.IsolationWidthExtent = new Extent(tdia_left_isolation, tdia_right_isolation);
                }
            }
        }

        //**********************************************************************
        // GetPrecursorRange()
        //
        //  Determine an appropriate minimum mz value of the precursor center.
        //**********************************************************************
        public static double GetPrecursorRange(List<Precursor> precursors, double mz_bin_size)
        {
            // Only the smallest precursor m/z sets where the grid starts. It is lowered by one bin
            // size and then rounded up onto the OPT_DIA_SLOPE grid, so a minimum of 400 with bin
            // size 4.0018 gives about 396.58.
            var min_mz = precursors.Min(x => x.Mz);
            var max_mz = precursors.Max(x => x.Mz);

            // We take the first mod-[mz_bin_size] value from max that is smaller than
            // the smallest value.
            min_mz -= mz_bin_size;

            // Make sure that it is a multiple of OPT_DIA_SLOPE + OPT_DIA_INT
            return ConvertToOptimizedMZ(min_mz);
        }

        //**********************************************************************
        // GetIsolationWidth()
        // 
        //  Using all the precursors w/o a diagnostic, get the valid 
        //  mzBinSize used to create the centers.
        //**********************************************************************
        public static double GetIsolationWidth(List<Precursor> precursors)
        {
            foreach (var prec in precursors)
            {
                if (prec.TDIAPrecursor != null)
                {
                    // The first precursor with scores supplies the width, snapped through
                    // ValidateMZBinSize; the remaining precursors are not checked.
                    return ValidateMZBinSize(prec.TDIAPrecursor.IsolationWidth);
                }
            }

            // Should never reach here. All of cases that call it use the precursors which
            // are not diagnostics. Should always have at least 1 valid DIA.
            throw new ApplicationException(String.Format(
                "There are {0} precursors, and 0 with any targeted DIA information",
                precursors.Count));
        }

        //**********************************************************************
        // CreateAcquisitions()
        //**********************************************************************
        public static List<Acquisition> CreateAcquisitions(List<Precursor> precursors,
            RefinementParams refinement_params)
        {
            // We create cells
            var acquisitions = new List<Acquisition>();

            // Create Acquisition Appender (like AddPrecursorsToAcquisition before)
            var precAppender = new AcquisitionAppender(precursors,
                refinement_params.AcquisitionWindowMin.Value / 2.0);

            // Get the Acquisitions
            var visited_names = new HashSet<String>();
            foreach (var original_prec in precursors)
            {
                // Precursors are compared by UniqueName in input order, so a later precursor
                // sharing a UniqueName never seeds its own acquisition.
                if (!visited_names.Contains(original_prec.UniqueName))
                {
                    // Create an acquisition from the base Precursor, and increment index
                    Acquisition an_acq = new Acquisition(original_prec, refinement_params);
                    // The seed is marked before the appender runs, and visited_names is passed by
                    // ref, so any names the appender adds to the set are skipped as later seeds.
                    visited_names.Add(original_prec.UniqueName);
                    precAppender.AddPrecursorsToAcquisition(an_acq, ref visited_names);
                    acquisitions.Add(an_acq);
                }
            }

            // Return a list (for convenience)
            return acquisitions;
        }


        //**********************************************************************
        // CreateAcquisitions2()
        //
        //  Create Acquisition by successively incorporating Precursors
        //  ordered by their RT's. 
        //**********************************************************************
        public static List<Acquisition> CreateAcquisitions2(List<Precursor> precursors,
            RefinementParams refinement_params)
        {
            // Half of the core acquisition's RT span for comparision
            var half_rt_span = refinement_params.AcquisitionWindowMin.Value / 2.0;

            // Order precursors by their retention time - acquisition matching is faster
            var ordered_precursors = precursors.OrderBy(x => x.MedianRTMin).ToList();

            // We assume all the isolation sizes are the same; extract it
            var iso_width = GetIsolationWidth(precursors);

            // Make mapping for mz to center-window
            var win_mz = GetPrecursorRange(precursors, iso_width);
            // win_mz and iso_width define the bins that win2idx.BinIdx uses to compare isolation
            // edges with precursor m/z.
            var win2idx = new MZIdx(win_mz, iso_width);

            // Initialize pool of all precursor indices
            var all_pnxs = new List<int>();
            for (var i = 0; i < precursors.Count; ++i)
            {
                // The pool holds indices into ordered_precursors, so position 0 is always the
                // earliest remaining retention time.
                all_pnxs.Add(i);
            }

            // Initialize retval
            var acqs = new List<Acquisition>();

            // Helper
            while (all_pnxs.Count > 0)
            {
                // Start with an acquisition from the first possible precursor.
                var apnx = all_pnxs[0];
                // The earliest remaining precursor seeds the next acquisition and leaves the pool.
                all_pnxs.RemoveAt(0);
                var first_prec = ordered_precursors[apnx];
                var acq = new Acquisition(first_prec, refinement_params);
                acqs.Add(acq);

                // Pack as many isolation windows as we can together without violating
                // one window's center being in the other window.
                var rt_window = acq.AcquisitionWindowExtent;
                var iso_extent = acq.IsolationEdgeExtent;

                var iso_bin_left = win2idx.BinIdx(iso_extent.Min);
                var iso_bin_right = win2idx.BinIdx(iso_extent.Max);
                // The seed's isolation edges, converted to bins, bound which precursor m/z bins
                // may join this acquisition.
                var iso_bin_ext = new ExtentInt(iso_bin_left, iso_bin_right);

                // Look ahead to find the first compatible acquisition
                var skip_idx = 0;
                // Candidates are scanned in retention-time order.
                while (skip_idx < all_pnxs.Count)
                {
                    var bpnx = all_pnxs[skip_idx];
                    var bprec = ordered_precursors[bpnx];

                    var neighborRT = bprec.MedianRTMin;
                    // Each candidate's RT window is its median RT plus or minus half of
                    // AcquisitionWindowMin. With a half span of 1.0 and an RT of 10.5 it runs from
                    // 9.5 to 11.5; if the acquisition ends at 9.2 the scan stops, since later
                    // candidates start even later.
                    var neighborRTWindow = new Extent(neighborRT - half_rt_span, neighborRT + half_rt_span);

                    // We have exhausted our search for the window if the minimum
                    // RT window isn't close in value to the end of the RT window.
                    if (neighborRTWindow.Min > rt_window.Max)
                        break;

                    // See if the precursor is in the isolation window and its RT region
                    // falls within the core acquisition region.
                    var win_bin = win2idx.BinIdx(bprec.Mz);
                    // A candidate joins only when its m/z bin lies within the seed's isolation
                    // bins and its RT window overlaps the acquisition's current window.
                    if (iso_bin_ext.InRange(win_bin) && neighborRTWindow.HasOverlap(rt_window))
                    {
                        acq.AddPrecursor(bprec);
                        // Removing the candidate shifts the next one into skip_idx, so the index
                        // is not advanced.
                        all_pnxs.RemoveAt(skip_idx); // Advancing the skip index in effect
                        // The acquisition window is read again after each addition, since it may
                        // change as precursors join.
                        rt_window = acq.AcquisitionWindowExtent;
                    }
                    else
                    {
                        // Skipped candidates stay in the pool for later acquisitions.
                        ++skip_idx;
                    }
                }

                // Squeeze Isolation extent
                var iso_half_width = iso_width / 2.0;
                // This runs over every acquisition made so far on each pass of the outer loop, not
                // only the new one.
                foreach (var ac in acqs)
                {
                    // Tightening uses half of the quantized isolation width.
                    ac.TightenIsolationWindow(iso_half_width);
                }
            }
            return acqs;
        }

        //**********************************************************************
        // ChromSettings
        //
        //  Chromatogram settings for a mass range within one scan filter.
        //**********************************************************************
        public class ChromSettings : IChromatogramSettings
        {
            /// <summary>
            /// Fixed settings: no delay, no fragment mass, no reference, and a single mass-range
            /// trace, matching the one entry in MassRanges.
            /// </summary>
            public double DelayInMin { get; } = 0.0;
            public double FragmentMass { get; } = 0.0;
            public bool IncludeReference { get; } = false;
            public int MassRangeCount { get; } = 1;
            public TraceType Trace { get; } = TraceType.MassRange;

            /// <summary>
            /// Takes the scan filter whose scans are read and the single m/z range for the trace;
            /// CreateTDIAPrecursor builds one per transition and window.
            /// </summary>
            public ChromSettings(String filter, Range mass_range)
            {
                Filter = filter;
                MassRanges = new Range[1];
                MassRanges[0] = mass_range;
            }

            public String Filter { get; }
            public Range[] MassRanges { get; }
        }
    }
}
