using CommandLine;
using CommandLine.Text;

namespace MergeRegisty
{
    class Options
    {
        [Option('s', "src", Required = true, HelpText = "Source regitry branch.")]
        public string SourceRegistry { get; set; }
        [Option('d', "dst", Required = true, HelpText = "Destination regitry branch.")]
        public string DestinationRegistry { get; set; }
        [Option('a', "srctype", Required = true, HelpText = "Source regitry type.")]
        public string SourceRegistryType { get; set; }
        [Option('b', "dsttype", Required = true, HelpText = "Destination regitry branch.")]
        public string DestinationRegistryType { get; set; }
    }
}
