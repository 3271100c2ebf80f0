/*
 * Row and collection types for binding fragment and chromatogram metrics to WPF tables. Each
 * setter that should refresh the view stores its value and calls UIBinding's OnPropertyChanged
 * with the property name. Order on both row types and PrecursorName on PrecursorRow are plain
 * properties that raise nothing, so the view is not told when they change after binding.
 */
using Brimerel.QUASANIX.Common.SignalProcessing;
using System.Collections.ObjectModel;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class ChromMetric : UIBinding
    {
        private int _rank;
        private double _metric;
        private string _name;

        /// <summary>
        /// Rank is not a constructor argument; it starts at 0 until a caller sets it.
        /// </summary>
        public ChromMetric(int order, string name, double metric)
        {
            Order = order;
            PrecursorName = name;
            Metric = metric;
            Rank = 0;
        }

        public int Order { get; set; }

        public int Rank
        {
            get
            {
                return _rank;
            }
            set
            {
                _rank = value;
                // The name string must match the property name exactly, or bound views will not
                // refresh this column.
                OnPropertyChanged("Rank");
            }
        }

        public double Metric
        {
            get
            {
                return _metric;
            }
            set
            {
                _metric = value;
                OnPropertyChanged("Metric");
            }
        }

        public string PrecursorName
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("PrecursorName");
            }
        }
    }

    public  class ChromMetricsCollection : UIBinding
    {
        /// <summary>
        /// Starts at 0, which points at the first row before any selection is made.
        /// </summary>
        int _selected_index = 0;
        private ObservableCollection<ChromMetric> _metrics;

        public int SelectedIndex
        {
            get
            {
                return _selected_index;
            }
            set
            {
                _selected_index = value;
                OnPropertyChanged("SelectedIndex");
            }
        }
        public ObservableCollection<ChromMetric> Metrics
        {
            get
            {
                return _metrics;
            }
            // Replacing the whole collection raises a change for Metrics; adding to or removing
            // from the current collection is reported by ObservableCollection itself.
            set
            {
                _metrics = value;
                OnPropertyChanged("Metrics");
            }
        }

        public ChromMetricsCollection()
        {
            // Starts empty rather than null so bindings and callers can add rows at once.
            Metrics = new ObservableCollection<ChromMetric>();
        }
    }

    public class PrecursorRow : UIBinding
    {
        private string _fragment_name;
        private int _rank;
        private double _mz;
        private int _z;
        private double _metric;
        private bool _is_good;

        /// <summary>
        /// Values go through the property setters, so each notifying property raises its change
        /// once during construction.
        /// </summary>
        public PrecursorRow(string precursor_name, string fragment_name, int order, int rank, double mz, int z, double metric, bool is_good)
        {
            PrecursorName = precursor_name;
            FragmentName = fragment_name;
            Order = order;
            Rank = rank;
            MZ = mz;
            Z = z;
            Metric = metric;
            IsGood = is_good;
        }

        public string PrecursorName { get; set; }

        public string FragmentName
        {
            get
            {
                return _fragment_name;
            }
            set
            {
                _fragment_name = value;
                OnPropertyChanged("FragmentName");
            }
        }

        public int Order { get; set; }

        public int Rank
        {
            get
            {
                return _rank;
            }
            set
            {
                _rank = value;
                OnPropertyChanged("Rank");
            }
        }

        public double MZ
        {
            get
            {
                return _mz;
            }
            set
            {
                _mz = value;
                OnPropertyChanged("MZ");
            }
        }

        public int Z
        {
            get
            {
                return _z;
            }
            set
            {
                _z = value;
                OnPropertyChanged("Z");
            }
        }

        public double Metric
        {
            get
            {
                return _metric;
            }
            set
            {
                _metric = value;
                OnPropertyChanged("Metric");
            }
        }

        public bool IsGood
        {
            get
            {
                return _is_good;
            }
            set
            {
                _is_good = value;
                OnPropertyChanged("IsGood");
            }
        }
    }
}
