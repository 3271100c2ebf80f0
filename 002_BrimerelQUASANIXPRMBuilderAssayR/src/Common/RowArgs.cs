/*
 * The fields of one row of the exported precursor list.
 */
namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// One exported row: the acquisition, retention-time window, polarity, mass range and FAIMS
    /// flag are fixed at construction, and only the m/z text and charge Z can be rewritten
    /// afterwards.
    /// </summary>
    public class RowArgs
    {
        public RowArgs(Acquisition acquisition, string acquisition_mz_string, int z, double rt_start, double rt_stop,
            string polarity, double first_mass, double last_mass, bool is_faims)
        {
            Acquisition = acquisition;
            AcquisitionMZString = acquisition_mz_string;
            Z = z;
            RTStart = rt_start;
            RTStop = rt_stop;
            Polarity = polarity;
            FirstMass = first_mass;
            LastMass = last_mass;
            IsFAIMS = is_faims;
        }

        public Acquisition Acquisition { get; }
        public string AcquisitionMZString { get; set; }
        public int Z { get; set; }
        public double RTStart { get; }
        public double RTStop { get; }
        public string Polarity { get; }
        public double FirstMass { get; }
        public double LastMass { get; }
        public bool IsFAIMS { get; }
    }
}
