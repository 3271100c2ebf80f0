/*
 * Application modes numbered 0 to 5 by order, each with display text. Default is 3, not 0, so an
 * uninitialised value reads as Peptide.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum ApplicationMode
    {
        [Description("Peptide")]
        Peptide,
        [Description("Intact Protein")]
        IntactProtein,
        [Description("Small Molecule")]
        SmallMolecule,
        [Description("Default")]
        Default,
        [Description("Single Cell Sensitivity")]
        SingleCellSensitivity,
        [Description("Isotope Ratio")]
        IsotopeRatio
    }
}
