/*
 * Finds the raw files that a report names: first where the report says, then beside the report
 * and the document, and last by asking the user.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Export
{
    public static class FindRawFiles
    {
        public static List<string> OrderFilesByDescendingDate(List<string> files)
        {
            return files.OrderByDescending(File.GetLastWriteTimeUtc).ToList();
        }

        /// <summary>
        /// Returns one existing path per report file, or an empty list when any of them is still
        /// missing after the user's choice.
        /// </summary>
        public static List<string> GetRawFileLocationsWithPossibleDialog(List<string> raw_files_from_report,
            List<string> obvious_locations_to_try, RawFiles dialog = null)
        {
            var folders = obvious_locations_to_try.Where(x => !string.IsNullOrEmpty(x))
                .Select(Path.GetDirectoryName).Where(x => x != null).Distinct().ToList();
            var found = raw_files_from_report.Select(file => FindFile(file, folders)).ToList();
            if (found.Contains(null))
            {
                var chosen = (dialog ?? new RawFiles()).OpenFileDialog();
                found = raw_files_from_report.Select((file, index) => found[index] ??
                    chosen.FirstOrDefault(x => Path.GetFileName(x).Equals(FileName(file), System.StringComparison.OrdinalIgnoreCase))).ToList();
                if (found.Contains(null))
                {
                    return new List<string>();
                }
            }
            return found;
        }

        private static string FileName(string path) => Path.GetFileName(path.Replace('\\', Path.DirectorySeparatorChar));

        private static string FindFile(string file, List<string> folders)
        {
            if (File.Exists(file))
            {
                return file;
            }
            return folders.Select(folder => Path.Combine(folder, FileName(file))).FirstOrDefault(File.Exists);
        }
    }
}
