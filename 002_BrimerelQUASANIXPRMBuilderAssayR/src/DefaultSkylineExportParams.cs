/*
 * Holds default values for Skyline export settings as settable properties with initializers, so a
 * new instance starts with these values and any of them can be replaced; nothing here checks or
 * ties the values together.
 */
namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class DefaultSkylineExportParams
    {
        public string TransPrecursorIonCharges { get; set; } = "2,3";
        public string TransProductIonCharges { get; set; } = "1,2";
        public double ImportSearchCutoffScore { get; set; } = 0.01;
        public string TransProductIonTypes { get; set; } = "y,b";
        /// <summary>
        /// Some settings are text that mixes a number with a unit or keyword, such as "0.5mz" or
        /// "ion 2", and whatever reads them has to parse that text.
        /// </summary>
        public string TransProductStartIon { get; set; } = "ion 2";
        public string TransProductEndIon { get; set; } = "last ion";
        public string LibraryMatchTolerance { get; set; } = "0.5mz";
        public string LibraryPickProductIons { get; set; } = "none";
        public string FullScanPrecursorIsotopes { get; set; } = "None";
        public string FullScanPrecursorAnalyzer { get; set; } = "none";
        public string FullScanAcquisitionMethod { get; set; } = "PRM";
        public string FullScanProductAnalyzer { get; set; } = "qit";
        public double FullScanProductRes { get; set; } = 0.5;
        public double FullScanProductResMZ { get; set; } = 200.0;
        public string FullScanRTFilter { get; set; } = "ms2_ids";
        public double FullScanRTFilterTolerance { get; set; } = 2;
        public double InstrumentMethodMZTolerance { get; set; } = 0.0001;
        public double InstrumentMinMZ { get; set; } = 40.0;
        public double InstrumentMaxMZ { get; set; } = 1500.0;
    }
}
