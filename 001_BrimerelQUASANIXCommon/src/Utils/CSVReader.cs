/*
 * Reads delimited text line by line from a StreamReader it disposes, splitting each line on any of
 * the delimiter characters, with no quote handling. With headers enabled the constructor consumes
 * the first line at once, so later reads start at data rows, and ReadRecordUsingHeaders pairs each
 * field with its header. A blank line and end of stream both come back as null. Lines starting with
 * '#' are skipped when ignoreCommentLines is set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Brimerel.QUASANIX.Common.Utils
{
    public class CSVReader : IDisposable
    {
        private StreamReader _streamReader;
        private readonly bool _ignoreCommentLines;

        public IList<string> Headers { get; private set; } = null;
        public bool UsesHeaders { get; }
        public char[] Delimeter { get; }

        public CSVReader(string path, bool hasHeaders, string delimeter = ",", bool ignoreCommentLines = true) :
            this(new StreamReader(path), hasHeaders, delimeter, ignoreCommentLines)
        {
        }

        public CSVReader(StreamReader sr, bool hasHeaders, string delimeter = ",", bool ignoreCommentLines = true)
        {
            _streamReader = sr;
            UsesHeaders = hasHeaders;
            _ignoreCommentLines = ignoreCommentLines;
            // Each character is its own separator, so ",;" splits on either a comma or a
            // semicolon.
            Delimeter = delimeter.ToCharArray();

            if (UsesHeaders)
            {
                // Consumes the first line, so the stream must be positioned at the header row.
                Headers = ParseRow(ReadLine());
            }
        }

        public IList<string> ReadRecord()
        {
            return ParseRow(ReadLine());
        }

        public Dictionary<string, string> ReadRecordUsingHeaders()
        {
            if (!UsesHeaders)
            {
                throw new Exception("This CSV data does not contain headers");
            }

            var csvRow = ParseRow(ReadLine());

            if (csvRow == null)
            {
                return null;
            }

            var csvData = new Dictionary<string, string>();
            // Loops over headers, not fields: extra fields are dropped and missing ones map to
            // null, so a row "a,b" under headers X,Y,Z gives X=a, Y=b, Z=null. Duplicate header
            // names make Add throw.
            for (int i = 0; i < Headers.Count; i++)
            {
                if (i < csvRow.Count)
                {
                    csvData.Add(Headers[i], csvRow[i]);
                }
                else
                {
                    csvData.Add(Headers[i], null);
                }
            }

            return csvData;
        }

        private string ReadLine()
        {
            var line = _streamReader.ReadLine();
            while (_ignoreCommentLines && line != null && line.StartsWith("#"))
                line = _streamReader.ReadLine();
            return line;
        }

        private IList<string> ParseRow(string row)
        {
            if (string.IsNullOrEmpty(row)) return null;

            return row.Split(Delimeter);
        }

        public void Dispose()
        {
            // Disposes the reader that was passed in or opened from the path.
            _streamReader.Dispose();
        }
    }
}
