/*
 * Window parameters whose value lives in the user settings: each reads through its getter and
 * writes through its setter, then saves the settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.Common
{
    public class UIParameterWithUserSave<T> : UIParameter<T>
    {
        protected readonly Action _settings_saver;
        protected readonly Func<T> _getter;
        protected readonly Action<T> _setter;

        public UIParameterWithUserSave(Action settings_saver, Func<T> getter, Action<T> setter)
        {
            _settings_saver = settings_saver;
            _getter = getter;
            _setter = setter;
        }

        public override T Value
        {
            get { return _getter(); }
            set
            {
                _setter(value);
                _settings_saver();
                OnPropertyChanged(nameof(Value));
            }
        }
    }

    /// <summary>
    /// An enum choice saved as its int value; the combo box lists Items and binds SelectedItem.
    /// </summary>
    public class UIEnumWithUserSave<T> : UIParameterWithUserSave<int> where T : struct, Enum
    {
        private T[] _enum_array = (T[])Enum.GetValues(typeof(T));

        public UIEnumWithUserSave(Action settings_saver, Func<int> getter, Action<int> setter)
            : base(settings_saver, getter, setter)
        {
        }

        public override int Value
        {
            get { return base.Value; }
            set { base.Value = value; OnPropertyChanged(nameof(SelectedItem)); }
        }

        public T[] MyEnumArray
        {
            get { return _enum_array; }
            set { _enum_array = value; OnPropertyChanged(nameof(Items)); OnPropertyChanged(nameof(SelectedItem)); }
        }

        public List<T> Items => MyEnumArray.Distinct().ToList();

        public T SelectedItem
        {
            get { return (T)Enum.ToObject(typeof(T), Value); }
            set { Value = Convert.ToInt32(value); }
        }
    }

    /// <summary>
    /// A range typed as "min-max", such as 5-60; Extent holds the parsed bounds and a text that
    /// does not parse is refused with a FormatException.
    /// </summary>
    public class UIDoubleRangeWithUserSave : UIParameterWithUserSave<string>
    {
        public UIDoubleRangeWithUserSave(Action settings_saver, Func<string> getter, Action<string> setter)
            : base(settings_saver, getter, setter)
        {
        }

        public Extent Extent => Parse(Value);

        public override string Value
        {
            get { return base.Value; }
            set { Parse(value); base.Value = value; }
        }

        public static Extent Parse(string text)
        {
            int split = (text != null && text.Length > 1) ? text.IndexOf('-', 1) : -1;
            if (split > 0 &&
                TryParseNumber(text.Substring(0, split), out double min) &&
                TryParseNumber(text.Substring(split + 1), out double max) &&
                min <= max)
            {
                return new Extent(min, max);
            }
            throw new FormatException($"'{text}' is not a range such as 5-60.");
        }

        /// <summary>
        /// Reads a bound in the current culture, the one the report load writes its ranges in; a
        /// bound written with a decimal point, such as the load's "0.0" retention-time start, is
        /// read in the invariant culture when the current one does not take it.
        /// </summary>
        private static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) ||
                double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
