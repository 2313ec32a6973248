using CommandLine;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace MergeRegisty
{
    class Program
    {
        static void Main(string[] args)
        {
            var opt = (Parser.Default.ParseArguments<Options>(args) as Parsed<Options>)?.Value;
            if (opt == null)
            {
                Environment.Exit(-1);
            }

            using (var src = RegistryHelper.GetRegFromStr(opt.SourceRegistry, false) ?? throw new ArgumentException("Source key not found:" + opt.SourceRegistry))
            using (var dst = RegistryHelper.GetRegFromStr(opt.DestinationRegistry))
            {
                src.CopyTo(dst);
                RegistryHelper.TryToResetSecurity(dst.Name);
            }
        }
    }
}
