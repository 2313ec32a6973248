// Stand-in for the outside .reg file library: reads a .reg file into its keys and their values by name ("@", the default value, is named ""); RegParserDotNet does the parsing.
using RegParserDotNet;
using System.Collections.Generic;
using System.IO;

namespace RegFileParser
{
    public class RegFileObject
    {
        public RegFileObject(string path)
        {
            foreach (var entry in new RegParser().Parse(File.ReadAllText(path)))
            {
                if (!RegValues.TryGetValue(entry.Path, out var values))
                {
                    RegValues[entry.Path] = values = new Dictionary<string, object>();
                }
                if (entry.Type != RegistryValueType.REG_KEY)
                {
                    values[entry.Property == "@" ? "" : entry.Property] = entry.Value;
                }
            }
        }

        public Dictionary<string, Dictionary<string, object>> RegValues { get; } = new Dictionary<string, Dictionary<string, object>>();
    }
}
