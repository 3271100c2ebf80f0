/*
 * Holds one report row for a single fragment or precursor trace, and the quality numbers computed
 * for it. Transition keeps identifiers, m/z values, charges, peak measures and the raw trace. At
 * construction it converts the label text to IsotopeLabelType and derives HasTMT and
 * IsPrecursorTransition; afterwards only ProductMz can change, through ConvertToLightIsotope.
 * TransitionMetric wraps a Transition with correlation, area, width and retention numbers, a Score
 * equal to correlation times area, and an IsGood flag that callers set. Both types clone by
 * rebuilding themselves through their constructors.
 */
namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimerel.QUASANIX.Common.SignalProcessing;

    public class Transition : IDeepCloneable<Transition>, IDeepCloneable
    {
        public Transition(string file_name, String compound_name,
                        double precursor_mz, int precursor_z, String isotope_label_type,
                        string protein,
                        double product_mz, string fragment_ion, int product_z, double retention_time_min,
                        double area, double height, double background, double shape_corr,
                        double[] raw_times_min, double[] raw_intensities, double fwhm_sec, ModificationUtils.ModType tmt_mod_type, double faims_cv,
                            string protein_locator, string peptide_locator, string transition_locator)
        {
            FileName = file_name;
            CompoundName = compound_name;
            PrecursorMz = precursor_mz;
            PrecursorZ = precursor_z;
            // Unknown label text falls back to Light; see ConvertIsotopeLabelType.
            IsotopeLabelType = ConvertIsotopeLabelType(isotope_label_type);
            Protein = protein;
            ProductMz = product_mz;
            FragmentIon = fragment_ion;
            ProductZ = product_z;
            RetentionTimeMin = retention_time_min;
            Area = area;
            Height = height;
            Background = background;
            ShapeCorr = shape_corr;
            RawTimesMin = raw_times_min;
            RawIntensities = raw_intensities;
            FWHMSec = fwhm_sec;
            // HasTMT is true only for TMTpro or TMT6; any other mod type, Unknown included, leaves
            // it false.
            HasTMT = (tmt_mod_type == ModificationUtils.ModType.TMTpro || tmt_mod_type == ModificationUtils.ModType.TMT6);
            TMTModType = tmt_mod_type;
            FAIMSCV = faims_cv;
            ProteinLocator = protein_locator;
            PeptideLocator = peptide_locator;
            TransitionLocator = transition_locator;
            // A case-sensitive substring test on the fragment name.
            IsPrecursorTransition = FragmentIon.Contains("precursor");
        }

        /// <summary>
        /// The label enum is turned back into text, which ConvertIsotopeLabelType lowercases to the
        /// same value. ProductMz is read as it stands now, so a clone made after
        /// ConvertToLightIsotope keeps the shifted value. The raw time and intensity arrays are
        /// passed as the same references, so the clone and the original share them.
        /// </summary>
        public Transition DeepClone()
        {
            return new Transition(FileName, CompoundName,
                                    PrecursorMz, PrecursorZ, IsotopeLabelType.ToString(),
                                    Protein, ProductMz, FragmentIon, ProductZ, RetentionTimeMin,
                                    Area, Height, Background, ShapeCorr, RawTimesMin, RawIntensities, FWHMSec, TMTModType, FAIMSCV,
                                    ProteinLocator, PeptideLocator, TransitionLocator);
        }

        object IDeepCloneable.DeepClone()
        {
            return DeepClone();
        }

        /// <summary>
        /// Lowercases before the lookup, so Heavy or HEAVY map to Heavy, while any unlisted text,
        /// such as medium, becomes Light.
        /// </summary>
        private IsotopeLabelType ConvertIsotopeLabelType(string str)
        {
            str = str.ToLower();
            if (!ISOTOPE_LABEL_TYPE_CVERT.ContainsKey(str))
            {
                return IsotopeLabelType.Light;
            }

            return ISOTOPE_LABEL_TYPE_CVERT[str];
        }

        /// <summary>
        /// Lowers the product m/z by the mass divided by the fragment charge, treating a charge of
        /// 0 or below as 1 so the division stays defined. For example, a mass of 200 at charge 2
        /// lowers ProductMz by 100. The test matches any name containing a lowercase y, and each
        /// call subtracts again, so it must run only once per transition.
        /// </summary>
        public void ConvertToLightIsotope(double modification_mass)
        {
            // only modify y ions, b ions do not have TMT mods
            if (FragmentIon.Contains('y'))
            {
                ProductMz -= modification_mass / Math.Max(1, ProductZ);
            }
        }

        public string FileName { get; }
        public String CompoundName { get; }
        public double PrecursorMz { get; }
        public int PrecursorZ { get; }
        public IsotopeLabelType IsotopeLabelType { get; }
        public string Protein { get; }
        /// <summary>
        /// The private setter is used only by ConvertToLightIsotope.
        /// </summary>
        public double ProductMz { get; private set; }
        public string FragmentIon { get; }
        public int ProductZ { get; }
        public double RetentionTimeMin { get; }
        public double Area { get; }
        public double Height { get; }
        public double Background { get; }
        public double ShapeCorr { get; }
        public double[] RawTimesMin { get; }
        public double[] RawIntensities { get; }
        public double FWHMSec { get; }
        public bool HasTMT { get; }
        public ModificationUtils.ModType TMTModType { get; }
        public double FAIMSCV { get; }
        public string ProteinLocator { get; }
        public string PeptideLocator { get; }
        public string TransitionLocator { get; }
        public bool IsPrecursorTransition { get; }


        /// <summary>
        /// The keys are lowercase because ConvertIsotopeLabelType lowercases its input before the
        /// lookup.
        /// </summary>
        private static Dictionary<string, IsotopeLabelType> ISOTOPE_LABEL_TYPE_CVERT = new Dictionary<string, IsotopeLabelType>()
        {
            {"heavy", IsotopeLabelType.Heavy },
            {"light", IsotopeLabelType.Light },
        };

        public static bool operator ==(Transition a1, Transition a2)
        {
            if (ReferenceEquals(a1, null)) return ReferenceEquals(a2, null);
            return a1.Equals(a2);
        }

        public static bool operator !=(Transition a1, Transition a2)
        {
            return !(a1 == a2);
        }

        /// <summary>
        /// Floating values are compared through NearlyEqual with a tolerance of 1e-12. Raw traces
        /// count only by their lengths, and Protein, IsotopeLabelType and the three locator strings
        /// take no part.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Transition other = (Transition)obj;

            return
                    FileName == other.FileName &&
                    CompoundName == other.CompoundName &&
                    PrecursorMz.NearlyEqual(other.PrecursorMz, 0.000000000001) &&
                    PrecursorZ == other.PrecursorZ &&
                    ProductMz.NearlyEqual(other.ProductMz, 0.000000000001) &&
                    FragmentIon == other.FragmentIon &&
                    ProductZ == other.ProductZ &&
                    RetentionTimeMin.NearlyEqual(other.RetentionTimeMin, 0.000000000001) &&
                    Area.NearlyEqual(other.Area, 0.000000000001) &&
                    Height.NearlyEqual(other.Height, 0.000000000001) &&
                    Background.NearlyEqual(other.Background, 0.000000000001) &&
                    ShapeCorr.NearlyEqual(other.ShapeCorr, 0.000000000001) &&
                    RawTimesMin.Length == other.RawTimesMin.Length &&
                    RawIntensities.Length == other.RawIntensities.Length &&
                    FWHMSec.NearlyEqual(other.FWHMSec, 0.000000000001) &&
                    HasTMT == other.HasTMT &&
                    TMTModType == other.TMTModType &&
                    FAIMSCV.NearlyEqual(other.FAIMSCV, 0.000000000001);
        }

        public override int GetHashCode()
        {
            // Only the members Equals compares exactly are hashed: the tolerant floating values,
            // Protein and the raw trace contents stay out, so equal transitions hash alike.
            return FileName.GetHashCode()
                   ^ CompoundName.GetHashCode()
                   ^ PrecursorZ.GetHashCode()
                   ^ FragmentIon.GetHashCode()
                   ^ ProductZ.GetHashCode()
                   ^ RawTimesMin.Length.GetHashCode()
                   ^ RawIntensities.Length.GetHashCode()
                   ^ HasTMT.GetHashCode()
                   ^ TMTModType.GetHashCode();
        }
    }

    public class TransitionMetric : IDeepCloneable<TransitionMetric>, IDeepCloneable
    {
        public TransitionMetric(Transition trans,
                                double corr,
                                double area,
                                double signal_to_background,
                                double rel_area,
                                double full_width_sec,
                                double rt_min)
        {
            Transition = trans;
            CorrToMedian = corr;
            SignalToBackground = signal_to_background;
            Area = area;
            // Score weights area by correlation: a correlation of 0.9 and an area of 1000 give
            // 900. Like the other metrics, it is fixed at construction.
            Score = corr * area;
            RelArea = rel_area;
            FullWidthSec = full_width_sec;
            RetentionTimeMin = rt_min;
            // Every new metric starts as not good, and callers change that through the public
            // IsGood setter.
            IsGood = false;
        }

        /// <summary>
        /// Clones the wrapped Transition too and copies IsGood, which the constructor would
        /// otherwise reset to false. Score is recomputed from the same correlation and area, so it
        /// matches the original.
        /// </summary>
        public TransitionMetric DeepClone()
        {
            var clone = new TransitionMetric(Transition.DeepClone(),
                                             CorrToMedian,
                                             Area,
                                             SignalToBackground,
                                             RelArea,
                                             FullWidthSec,
                                             RetentionTimeMin);
            clone.IsGood = IsGood;
            return clone;
        }

        object IDeepCloneable.DeepClone()
        {
            return DeepClone();
        }

        public Transition Transition { get; set; }
        public double Score { get; }
        public double Area { get; }

        public double CorrToMedian { get; }
        public double SignalToBackground { get; }
        public double RelArea { get; }
        public double FullWidthSec { get; }
        public double RetentionTimeMin { get; }
        public bool IsGood { get; set; }
    }
}
