/*
 * Stand-in for the host's tool client (SkylineTool.SkylineToolClient), which connects an external
 * tool to a running host document. The host is not rebuilt: the connection names the host
 * process by its id ("<name>-<pid>" or "<pid>"), and deleted element locators are kept in
 * DeletedElements.
 */
using System;
using System.Collections.Generic;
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

        public List<string> DeletedElements { get; } = new List<string>();

        public int GetProcessId()
        {
            string digits = new string(_connection_name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return int.TryParse(digits, out int id) ? id : 0;
        }

        public void DeleteElements(string[] element_locators)
        {
            DeletedElements.AddRange(element_locators);
        }

        public void Dispose()
        {
        }
    }
}
