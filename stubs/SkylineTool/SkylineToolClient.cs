/*
 * Stand-in for the host's tool client (SkylineTool.SkylineToolClient), which connects an external
 * tool to a running host document. The host is not rebuilt: the connection names the host
 * process by its id ("<name>-<pid>" or "<pid>"), and the element locators it is asked to delete
 * are appended, one a line, to "<connection>.deleted.txt" in the temporary folder.
 */
using System;
using System.IO;
using System.Linq;

namespace SkylineTool
{
    public class SkylineToolClient : IDisposable
    {
        private readonly string _connection_name;

        public SkylineToolClient(string connection_name, string tool_name)
        {
            _connection_name = connection_name ?? string.Empty;
            ToolName = tool_name;
        }

        public string ToolName { get; }

        public string DeletedElementsFile => Path.Combine(Path.GetTempPath(), _connection_name + ".deleted.txt");

        public int GetProcessId()
        {
            string digits = new string(_connection_name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return int.TryParse(digits, out int id) ? id : 0;
        }

        public void DeleteElements(string[] element_locators)
        {
            File.AppendAllLines(DeletedElementsFile, element_locators);
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
