/*
 * Reads a settings object from a JSON file; properties the file leaves out keep their defaults.
 */
using System.IO;
using System.Text.Json;

namespace Brimerel.QUASANIX.PRMBuilder.Common
{
    public class JsonFileLoader
    {
        public T LoadFromPath<T>(string path) where T : new()
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T();
        }
    }
}
