/*
 * Holds a list of raw data file paths and offers a multi-select dialog for picking .raw files.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using System.Linq;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class RawFiles
    {
        #region Public Properties

        public List<string> Files { get; set; } = new List<string>();

        #endregion

        #region Public Methods

        public virtual List<string> OpenFileDialog()
        {
            OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = "Brimerel Raw File (.raw)|*.raw*",
                Multiselect = true
            };

            // The chosen paths are returned rather than stored in Files; cancelling gives an empty
            // list.
            if (ofd.ShowDialog().Value)
            {
                return ofd.FileNames.ToList();
            }
            return new List<string>();
        }

        #endregion
    }
}
