/*
 * Runs MergeRegisty.exe under mono as a separate process and checks its exit code, console text
 * and the HKEY_CURRENT_USER data it leaves behind. Each test gets its own key names and temporary
 * working directory from per-instance fields. It prepares source keys and an exclusion .reg file,
 * calls Run or Merge, then reads the destination keys back. Dispose deletes both keys and the
 * directory afterwards.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MergeRegisty.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The suffix is new for each instance, and xUnit builds a new instance for every test, so
        /// tests never share keys or directories.
        /// </summary>
        private readonly string product = "MergeRegistyTest" + Guid.NewGuid().ToString("N");
        private readonly string workDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        private string Source => @"HKEY_CURRENT_USER\Software\" + product + "From";
        private string Destination => @"HKEY_CURRENT_USER\Software\" + product + "To";

        /// <summary>
        /// The directory must exist before the exclusion file is written into it. Writing a
        /// header-only file here means tests that never call WriteExclusions still have one in
        /// place.
        /// </summary>
        public ProgramTests()
        {
            Directory.CreateDirectory(workDir);
            WriteExclusions();
        }

        public void Dispose()
        {
            // Passing false skips keys a test never created, as in UnknownHiveStops, instead of
            // throwing during cleanup.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + product + "From", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + product + "To", false);
            Directory.Delete(workDir, true);
        }

        private void WriteExclusions(params string[] lines)
        {
            // The file goes into workDir, which Run sets as the program's working directory. With
            // no lines it holds only the header, a blank line and a trailing line break.
            File.WriteAllText(Path.Combine(workDir, "excludedOvverideRegs.reg"),
                "Windows Registry Editor Version 5.00\r\n\r\n" + string.Join("\r\n", lines) + "\r\n");
        }

        private (int ExitCode, string Output, string Error) Run(string arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MergeRegisty.exe") + "\" " + arguments)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read to the
                // end. Reading the two pipes one after the other could deadlock once the child
                // fills the pipe that is not being read.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        private string Merge(string source, string destination)
        {
            var result = Run("-s '" + source + "' -d '" + destination + "' -a x -b y");
            // A nonzero exit fails the test, with the program's output and error text as the
            // failure message.
            Assert.True(result.ExitCode == 0, result.Output + result.Error);
            return result.Output;
        }

        [Fact]
        public void MissingRequiredOptionFails()
        {
            // The -d option is left out, so the run is expected to exit nonzero and report a
            // required option on standard error.
            var result = Run("-s '" + Source + "' -a x -b y");

            Assert.NotEqual(0, result.ExitCode);
            Assert.Contains("Required option", result.Error);
        }

        [Fact]
        public void MergeCopiesValuesWithTheirKindAndSubkeys()
        {
            using (var source = Registry.CurrentUser.CreateSubKey(@"Software\" + product + "From"))
            using (var sub = source.CreateSubKey("Sub"))
            {
                source.SetValue("Text", "hello", RegistryValueKind.ExpandString);
                source.SetValue("Number", 42, RegistryValueKind.DWord);
                sub.SetValue("Lines", new[] { "a", "b" }, RegistryValueKind.MultiString);
            }

            // The destination path contains Wow6432Node, yet the checks below open
            // Software\productTo without it, so the test expects that segment to be dropped.
            var output = Merge(Source, @"HKEY_CURRENT_USER\Software\Wow6432Node\" + product + "To");

            Assert.Contains("Copy value: Lines", output);
            using (var destination = Registry.CurrentUser.OpenSubKey(@"Software\" + product + "To"))
            using (var sub = destination.OpenSubKey("Sub"))
            {
                // Value kinds are checked as well as data, so ExpandString and MultiString must
                // not come back as plain strings.
                Assert.Equal(RegistryValueKind.ExpandString, destination.GetValueKind("Text"));
                Assert.Equal("hello", destination.GetValue("Text"));
                Assert.Equal(42, destination.GetValue("Number"));
                Assert.Equal(RegistryValueKind.MultiString, sub.GetValueKind("Lines"));
                Assert.Equal(new[] { "a", "b" }, sub.GetValue("Lines"));
            }
        }

        [Fact]
        public void ExcludedValueKeepsTheDestinationData()
        {
            // The section header names the Dorlebex key, not the key being merged, and lists Kept
            // and the default value. The test still expects both to keep their old data, while
            // Copied, which is not listed, gets the new value.
            WriteExclusions(@"[HKEY_CURRENT_USER\Software\Dorlebex\Sub]", "\"Kept\"=\"any\"", "@=\"any\"");
            using (var source = Registry.CurrentUser.CreateSubKey(@"Software\" + product + @"From\Sub"))
            using (var destination = Registry.CurrentUser.CreateSubKey(@"Software\" + product + @"To\Sub"))
            {
                source.SetValue("Kept", "new");
                // The empty name sets the key's default value, which matches @ in the exclusion
                // file.
                source.SetValue("", "new");
                source.SetValue("Copied", "new");
                destination.SetValue("Kept", "old");
                destination.SetValue("", "old");
            }

            var output = Merge(Source + @"\Sub", Destination + @"\Sub");

            Assert.Contains("Ignore src key: ", output);
            using (var destination = Registry.CurrentUser.OpenSubKey(@"Software\" + product + @"To\Sub"))
            {
                Assert.Equal("old", destination.GetValue("Kept"));
                Assert.Equal("old", destination.GetValue(""));
                Assert.Equal("new", destination.GetValue("Copied"));
            }
        }

        [Fact]
        public void UnknownHiveStops()
        {
            var result = Run(@"-s 'HKEY_NOWHERE\Software\X' -d '" + Destination + "' -a x -b y");

            Assert.NotEqual(0, result.ExitCode);
            // The assertion expects the spelling "Unknow" exactly as written here.
            Assert.Contains("Unknow key:", result.Error);
        }
    }
}
