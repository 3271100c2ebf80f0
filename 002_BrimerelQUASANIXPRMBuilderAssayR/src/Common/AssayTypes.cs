/*
 * Small shared types of the assay refinement program: the document and label kinds, the views
 * of a precursor and a histogram that other classes read, and the check of a control's input.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public enum DocumentMode { Protein, Molecule }

    public enum IsotopeLabelType { Light, Heavy }

    public interface IPrecursorMod
    {
        bool IsHeavyIsotope { get; }
        string CompoundName { get; }
    }

    public interface IHistogram
    {
        double[] XAxis { get; }
        double[] PlotXAxis { get; }
        double[] Counts { get; }
    }

    public static class ControlCheck
    {
        /// <summary>
        /// False when the control, or any control inside it, holds input that its binding refused.
        /// </summary>
        public static bool IsValid(DependencyObject control)
        {
            return !Validation.GetHasError(control) &&
                LogicalTreeHelper.GetChildren(control).OfType<DependencyObject>().All(IsValid);
        }
    }
}
