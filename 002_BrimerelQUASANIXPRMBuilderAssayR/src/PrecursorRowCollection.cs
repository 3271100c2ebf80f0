/*
 * Holds one precursor's transition rows and the selected row index for a grid, raising a change
 * notification whenever either property is replaced so that bound controls refresh.
 */
using LiveCharts;
using System.Windows;
using System.Windows.Controls;

using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
  public class PrecursorRowCollection:UIBinding
  {
    public int SelectedIndex
    {
      get { return _selected_index; }
      set { _selected_index = value; OnPropertyChanged("SelectedIndex"); }
    }
    public System.Collections.ObjectModel.ObservableCollection<PrecursorRow> Rows
    {
      get { return _rows; }
      set { _rows = value; OnPropertyChanged("Rows"); }
    }
    /// <summary>
    /// Starts with an empty collection so the bound grid has a source before any precursor is
    /// shown.
    /// </summary>
    public PrecursorRowCollection() { Rows = new System.Collections.ObjectModel.ObservableCollection<PrecursorRow>(); }
    private System.Collections.ObjectModel.ObservableCollection<PrecursorRow> _rows;
    private int _selected_index = 0;
  }
}
