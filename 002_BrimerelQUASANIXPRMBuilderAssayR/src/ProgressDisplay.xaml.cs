/*
 * ProgressBarView holds a progress value and an indeterminate flag, and raises a change
 * notification for each. ProgressDisplay creates one of these, plus a string parameter for the
 * status text, and makes them the data contexts of the XAML bar and text block so that both follow
 * later updates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
  public class ProgressBarView : UIBinding
  {
    public double Value
    {
      get { return _value; }
      set { _value = value; OnPropertyChanged("Value"); }
    }
    public bool IsIndeterminate
    {
      get { return _is_indeterminate; }
      set { _is_indeterminate = value; OnPropertyChanged("IsIndeterminate"); }
    }
    double _value = 0;
    bool _is_indeterminate = false;
  }

  public partial class ProgressDisplay : UserControl
  {
    public ProgressBarView ProgressBar { get; set; }
    public UIParameter<string> ProgressText { get; }
    public ProgressDisplay()
    {
      InitializeComponent();
      // The DataContext is set only in this constructor, so assigning a new view to ProgressBar
      // later leaves the bar bound to this first instance.
      ProgressBar = new ProgressBarView();
      ProgressText = new UIParameter<string>();
      loading_progress_bar.DataContext = ProgressBar;
      progress_text_box.DataContext = ProgressText;
      ProgressText.Value = String.Empty;
    }
  }
}
