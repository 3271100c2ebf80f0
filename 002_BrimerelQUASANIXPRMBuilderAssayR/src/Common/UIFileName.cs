/*
 * A file path chosen by the user and kept in the user settings. Value is the text the window
 * shows: the path, or a message while the choice is disabled.
 */
using System;
using System.IO;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// Value is only the text shown; the path itself is read back through the getter each time, so
    /// the two differ while a message is displayed.
    /// </summary>
    public class UIFileName : UIParameter<string>
    {
        protected readonly string _file_filter;
        private readonly Action _settings_saver;
        private readonly Func<string> _getter;
        private readonly Action<string> _setter;

        public UIFileName(string file_filter, Action settings_saver, Func<string> getter, Action<string> setter)
        {
            _file_filter = file_filter;
            _settings_saver = settings_saver;
            _getter = getter;
            _setter = setter;
            // The saved path is shown from the start, so the getter must already work when the
            // constructor runs.
            Value = FullPath;
        }

        public string FullPath => _getter() ?? string.Empty;

        public bool IsEnabledAndHasPath => IsEnabled && !string.IsNullOrEmpty(FullPath);

        /// <summary>
        /// Stores first, saves the settings, then rereads through the getter, so the shown text is
        /// what was stored; null is stored as an empty string.
        /// </summary>
        public void SetPath(string path)
        {
            _setter(path ?? string.Empty);
            _settings_saver();
            Value = FullPath;
        }

        public virtual bool OpenFileDialog()
        {
            var ofd = new Microsoft.Win32.OpenFileDialog { Filter = _file_filter, Multiselect = false };
            // ShowDialog returns a nullable bool and only true counts, so cancel or null leaves
            // the path unchanged.
            if (ofd.ShowDialog() == true)
            {
                SetPath(ofd.FileName);
                return true;
            }
            return false;
        }

        public void EnableAndClear()
        {
            IsEnabled = true;
            Value = FullPath;
        }

        /// <summary>
        /// Only the shown text changes; the stored path stays, and EnableAndClear shows it again.
        /// </summary>
        public void DisableAndShowMessage(string message)
        {
            IsEnabled = false;
            Value = message;
        }
    }
}
