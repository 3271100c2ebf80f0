/*
 * Base of every object a window binds to: raises PropertyChanged so the bound controls follow.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.SignalProcessing
{
    public abstract class UIBinding : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string property_name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property_name));
        }
    }

    /// <summary>
    /// A value shown in a window with its enabled and visible state; bindings read Value,
    /// IsEnabled and IsVisible.
    /// </summary>
    public class UIParameter<T> : UIBinding
    {
        private T _value;
        private bool _is_enabled = true;
        private bool _is_visible = true;

        public virtual T Value
        {
            get { return _value; }
            set { _value = value; OnPropertyChanged(nameof(Value)); }
        }

        public bool IsEnabled
        {
            get { return _is_enabled; }
            set { _is_enabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }

        public bool IsVisible
        {
            get { return _is_visible; }
            set { _is_visible = value; OnPropertyChanged(nameof(IsVisible)); }
        }
    }

    /// <summary>Receives the status text, the percentage done and the cancel request of a long task.</summary>
    public interface IProgressReporter
    {
        void SetProgressTextMessage(string message);
        void AppendProgressTextMessage(string message);
        void SetProgressAmount(int progress_percentage);
        bool IsCanceled { get; }
    }

    public interface IDeepCloneable
    {
        object DeepClone();
    }

    public interface IDeepCloneable<T> : IDeepCloneable
    {
        new T DeepClone();
    }
}
