/*
 * Reads the arguments the host passes when it starts this program as an external tool. A path
 * that holds spaces may arrive split over several arguments, so the pieces are joined until they
 * match the expected file ending.
 */
using System;
using System.Text.RegularExpressions;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class SkylinePluginResult
    {
        public SkylinePluginResult(string parsed_argument, int last_index)
        {
            ParsedArgument = parsed_argument;
            LastIndex = last_index;
        }

        public string ParsedArgument { get; }

        /// <summary>Index of the last argument that the parsed argument took.</summary>
        public int LastIndex { get; }
    }

    public class SkylinePluginArgs
    {
        private readonly Regex _ending;

        public SkylinePluginArgs(string ending_pattern)
        {
            _ending = new Regex(ending_pattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Joins arguments from start_index with single spaces until the text matches; for example
        /// "C:\My", "Data\report.csv" gives "C:\My Data\report.csv" with LastIndex 1.
        /// </summary>
        public SkylinePluginResult ParseArgs(string[] args, int start_index)
        {
            string joined = null;
            for (int index = start_index; index < args.Length; ++index)
            {
                joined = joined == null ? args[index] : $"{joined} {args[index]}";
                if (_ending.IsMatch(joined))
                {
                    return new SkylinePluginResult(joined, index);
                }
            }
            throw new ArgumentException($"Problem parsing args {GetConcatArgs(args)}");
        }

        public string GetConcatArgs(string[] args)
        {
            return string.Join(" ", args);
        }
    }
}
