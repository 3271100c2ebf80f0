/*
 * Keeps a user-chosen CSV of protein accessions as a set, tied to a file path held by its
 * UIFileName base. Choosing a file through OpenFileDialog loads it and keeps the path only when at
 * least one accession was read. GetPrioritizedProteins reads the file again from the stored path
 * whenever the set is empty.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class ProteinPriorityFile : UIFileName
    {
        #region Constructor

        public ProteinPriorityFile(string file_filter, Action settings_saver, 
            Func<string> parameter_getter, Action<string> parameter_setter)
            : base(file_filter, settings_saver, parameter_getter, parameter_setter)
        {
            PrioritizedProteinAccessions = new HashSet<string>();
            SetPath(string.Empty);
        }

        #endregion

        #region Properties

        HashSet<string> PrioritizedProteinAccessions { get; set; }

        #endregion

        #region Public Methods

        public void Clear()
        {
            SetPath(string.Empty);
            PrioritizedProteinAccessions.Clear();
        }

        public HashSet<string> GetPrioritizedProteins()
        {
            // A stored path with an empty set triggers a read, so a path set without a load is
            // read on first use; a missing file or one with no accessions leaves the set empty.
            if(!string.IsNullOrEmpty(FullPath) && PrioritizedProteinAccessions.Count == 0)
            {
                LoadFile(FullPath);
            }

            return PrioritizedProteinAccessions;
        }

        public void LoadFile(string file_name)
        {
            // An empty or missing file name is ignored silently and leaves any earlier accessions
            // in place.
            if (string.IsNullOrEmpty(file_name))
            {
                return;
            }

            if(!File.Exists(file_name))
            {
                return;
            }

            using (TextFieldParser tfp = new TextFieldParser(file_name))
            {
                tfp.TextFieldType = FieldType.Delimited;
                tfp.SetDelimiters(",");

                // The old set is cleared only once the file is open. Every non-empty
                // comma-separated field on every line becomes an accession, and duplicates
                // collapse in the set.
                PrioritizedProteinAccessions.Clear();
                while (!tfp.EndOfData)
                {
                    string[] protein_names = tfp.ReadFields();

                    foreach (string name in protein_names)
                    {
                        if (!string.IsNullOrEmpty(name))
                        {
                            PrioritizedProteinAccessions.Add(name);
                        }
                    }
                }
            }
        }

        #endregion
        #region Overrides

        public override bool OpenFileDialog()
        {
            OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = _file_filter,
                Multiselect = false
            };

            // Cancelling, or picking a file with no accessions, clears both the path and the set
            // and returns false.
            if (ofd.ShowDialog().Value)
            {
                LoadFile(ofd.FileName);

                if (PrioritizedProteinAccessions.Count > 0)
                {
                    SetPath(ofd.FileName);
                    return true;
                }
                else
                {
                    Clear();
                    return false;
                }
            }
            else
            {
                Clear();
                return false;
            }
        }

        #endregion
    }
}
