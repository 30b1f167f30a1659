/*
 * Runs the MultiTargetManager program as a separate Mono process against a registry kept as files
 * under the machine folder, then checks the registry entries, InstallInfo.xml and log the run
 * leaves behind. The constructor builds the folders and seeds the registry by running machine.sh.
 * Each test then uses Main for a whole run or Call for one public method through csharp. Key,
 * Value and Entry read registry values back from those files, Snapshot compares the whole tree
 * before and after, and Dispose deletes the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace MultiTargetManagerConsole.Tests
{
    /// <summary>
    /// Each test lays out, in a new temporary folder, the tool's folder, a copy of the shipped
    /// InstallInfo.xml one level up beside it and the stand-in machine, runs the tool there in a
    /// process of its own (Mono keeps registry keys within a process) and reads back the files
    /// that the run left.
    /// </summary>
    public class MultiTargetManagerTests : IDisposable
    {
        /// <summary>
        /// Entry appends a runtime key name and AssemblyFoldersEx to this path.
        /// </summary>
        private const string Runtimes = @"SOFTWARE\Microsoft\.NETFramework\";
        private const string Phone = @"SOFTWARE\Microsoft\Microsoft SDKs\Silverlight for Phone\v4.0\AssemblyFoldersEx\";

        /// <summary>
        /// A new GUID per test instance, formatted "N" as 32 hex digits without dashes, keeps the
        /// folders of concurrent tests apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "multitargetmanager-" + Guid.NewGuid().ToString("N"));
        private readonly string tool;
        private readonly string machine;
        private readonly string suite;
        private readonly string installInfo;
        private readonly string log;

        public MultiTargetManagerTests()
        {
            tool = Directory.CreateDirectory(Path.Combine(root, "tool")).FullName;
            machine = Path.Combine(root, "machine");
            // The trailing slash lets expected values be built as suite plus a backslash-separated
            // part, such as suite + @"Assemblies\4.0".
            suite = Path.Combine(machine, "suite") + "/";
            installInfo = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "InstallInfoGenerator")).FullName, "InstallInfo.xml");
            log = Path.Combine(tool, "MultiTargetManager.log");
            // The tool's executable is copied from the test output folder, so the tests need it
            // built beside them.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MultiTargetManager.exe"), Path.Combine(tool, "MultiTargetManager.exe"));
            File.Copy(Shipped("InstallInfo.xml"), installInfo);
            // The seed script gets the machine folder as its argument, and Run fails the
            // constructor unless it exits with 0.
            Run("sh", "\"" + Shipped("machine.sh") + "\" \"" + machine + "\"");
        }

        public void Dispose()
        {
            // The recursive delete removes the tool, registry and InstallInfo folders together.
            Directory.Delete(root, true);
        }

        [Fact]
        public void WritesTheFrameworkIntoInstallInfo()
        {
            Main("4.0");
            Assert.Equal("4.0", XDocument.Load(installInfo).Root.Element("CurrentTargetFrameworkVersion").Value);
            // A successful run writes no log at all.
            Assert.False(File.Exists(log));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<InstallInfo />")]
        public void LogsAnInstallInfoWithoutTheVersionAndGoesOn(string content)
        {
            // Null tests a missing file, and the other case tests a root with no
            // CurrentTargetFrameworkVersion element.
            if (content == null)
                File.Delete(installInfo);
            else
                File.WriteAllText(installInfo, content);

            Main("4.0");

            Assert.Contains("Error Details : ", File.ReadAllText(log));
            // The file must stay as it was: still absent in the null case, so both sides are null,
            // or unchanged otherwise.
            Assert.Equal(content, File.Exists(installInfo) ? File.ReadAllText(installInfo) : null);
            // After the logged error the registry work still goes ahead.
            Assert.Equal(suite + @"Assemblies\4.0", Entry("v4.0.30319", "4.0"));
        }

        [Fact]
        public void RemovesTheSuitesEarlierEntriesAndKeepsOtherVendors()
        {
            Main("4.0");
            Assert.Null(Entry("v4.0.30319", "3.5"));
            // A value whose name lacks the suite's prefix survives the cleanup.
            Assert.Equal(@"C:\Other Vendor\Assemblies", Value(Runtimes + @"v4.0.30319\AssemblyFoldersEx\Other Vendor Controls"));
        }

        [Fact]
        public void RegistersTheSuitesFoldersForTheInstalledRuntimes()
        {
            Main("4.0");
            Assert.Equal(suite + @"Assemblies\3.5", Entry("v2.0.50727", "3.5"));
            foreach (string framework in new[] { "4.0", "4.5" })
            {
                // Maps each framework to the runtime key its folders go under.
                string runtime = framework == "4.0" ? "v4.0.30319" : "v4.5.50709";
                Assert.Equal(suite + @"Assemblies\" + framework, Entry(runtime, framework));
                Assert.Equal(suite + @"Assemblies\" + framework + @"\MVC3", Entry(runtime, framework + " MVC3"));
                Assert.Equal(suite + @"Assemblies\" + framework + @"\MVC4", Entry(runtime, framework + " MVC4"));
            }
        }

        [Fact]
        public void RegistersOnly20UnderThe20RuntimeFor20()
        {
            Main("2.0");
            Assert.Equal(suite + @"Assemblies\2.0", Entry("v2.0.50727", "2.0"));
            // With 2.0 chosen, the 3.5 folder is not registered under the 2.0 runtime.
            Assert.Null(Entry("v2.0.50727", "3.5"));
            Assert.Equal(suite + @"Assemblies\4.0", Entry("v4.0.30319", "4.0"));
        }

        [Fact]
        public void SkipsTheFolderOfARuntimeNotInstalled()
        {
            // Removing the v3.5 setup key makes Framework.SetupValue read 0, so the 3.5 runtime
            // counts as not installed.
            Directory.Delete(Key(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5"), true);
            Main("4.0");
            Assert.Null(Entry("v2.0.50727", "3.5"));
            Assert.Equal(suite + @"Assemblies\4.0", Entry("v4.0.30319", "4.0"));
        }

        [Fact]
        public void SkipsTheEntriesOfFoldersTheSuiteLacks()
        {
            // This non-recursive delete needs MVC3 to be empty, or the test fails here.
            Directory.Delete(suite + "Assemblies/4.0/MVC3");
            Directory.Delete(suite + "Assemblies/4.5", true);
            Main("4.0");
            Assert.Equal(suite + @"Assemblies\4.0", Entry("v4.0.30319", "4.0"));
            Assert.Null(Entry("v4.0.30319", "4.0 MVC3"));
            Assert.Null(Entry("v4.0.30319", "4.0 MVC4"));
            Assert.Null(Entry("v4.5.50709", "4.5"));
            Assert.Null(Entry("v4.5.50709", "4.5 MVC3"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("\"\"")]
        public void ChangesNothingWithoutAFramework(string arguments)
        {
            // The snapshot holds every file under root, including registry values and any log, so
            // a single write fails the test.
            string before = Snapshot();
            Main(arguments);
            Assert.Equal(before, Snapshot());
        }

        [Fact]
        public void CreatesThePhoneEntryFor40()
        {
            Call("CreateSilverlightforPhoneKey(\"4.0\")");
            // The expected value uses a lowercase "assemblies", unlike the AssemblyFoldersEx
            // entries.
            Assert.Equal(suite + @"assemblies\4.0", Value(Phone + "Syncfusion Controls 4.0"));
        }

        [Fact]
        public void CreatesNoPhoneEntryForAnotherVersion()
        {
            string before = Snapshot();
            Call("CreateSilverlightforPhoneKey(\"3.5\")");
            Assert.Equal(before, Snapshot());
        }

        [Fact]
        public void DeletesTheSuitesPhoneEntriesAndKeepsOtherVendors()
        {
            Call("DeleteSilverlightforPhoneKey()");
            Assert.Null(Value(Phone + "Syncfusion Controls 3.5"));
            Assert.Equal(@"C:\Other Vendor\Phone", Value(Phone + "Other Vendor Phone Controls"));
        }

        [Fact]
        public void StartsTheToolboxInstallerWithTheArguments()
        {
            // Mono first looks the started program up in the working directory under its whole
            // name, backslashes and all, then starts it at the path with the separators turned.
            string installer = @"..\ToolBoxInstallers\SyncfusionToolboxInstaller.exe";
            File.Copy(Shipped("toolbox-installer.sh"), Path.Combine(tool, installer));
            // The copy below resolves through "..", so it lands in a ToolBoxInstallers folder
            // beside the tool folder, which must exist first.
            Directory.CreateDirectory(Path.Combine(root, "ToolBoxInstallers"));
            File.Copy(Shipped("toolbox-installer.sh"), Path.Combine(tool, installer.Replace('\\', '/')));
            Call("ToolboxConfiguration(\"/install /vs 11.0\")");

            // The tool does not wait for the installer.
            string recorded = Path.Combine(tool, "toolbox-installer.args");
            // Polls up to 100 times at 100 ms, about ten seconds, and ReadAllText then throws if
            // the file never appeared.
            for (int i = 0; i < 100 && !File.Exists(recorded); i++)
                Thread.Sleep(100);
            Assert.Equal("/install /vs 11.0\n", File.ReadAllText(recorded));
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void LogsAToolboxInstallerThatCannotStart()
        {
            Call("ToolboxConfiguration(\"/install\")");
            // No installer was copied, so starting it fails and the log must name its path.
            Assert.Contains(@"..\ToolBoxInstallers\SyncfusionToolboxInstaller.exe", File.ReadAllText(log));
        }

        private static string Shipped(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shipped", name);
        }

        // Runs a command in the tool's folder on the stand-in machine and waits for it to end.
        private void Run(string file, string arguments)
        {
            // UseShellExecute must be false for the EnvironmentVariables set below to reach the
            // process.
            var start = new ProcessStartInfo(file, arguments) { WorkingDirectory = tool, UseShellExecute = false };
            // MONO_IOMAP=all lets Mono match paths with backslashes and in any case, and
            // MONO_REGISTRY_PATH makes its registry read and write under the machine folder.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = machine;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                // Any nonzero exit fails the test, so a run that only logs an error must still
                // exit with 0.
                Assert.Equal(0, process.ExitCode);
            }
        }

        private void Main(string arguments)
        {
            Run("mono", "MultiTargetManager.exe " + arguments);
        }

        // Makes one public call of MultiTargetManager through Mono's csharp.
        private void Call(string call)
        {
            // Quotes in the call are escaped because the -e expression is itself quoted:
            // CreateSilverlightforPhoneKey("4.0") is passed as
            // CreateSilverlightforPhoneKey(\"4.0\").
            Run("csharp", "-r:MultiTargetManager.exe -e \"new MultiTargetManagerConsole.MultiTargetManager()." + call.Replace("\"", "\\\"") + ";\"");
        }

        // The folder of a registry key of the stand-in machine, where Mono keeps it.
        private string Key(string path)
        {
            // The path is lowercased and its separators turned, so NDP\v3.5 becomes
            // machine/LocalMachine/software/microsoft/net framework setup/ndp/v3.5.
            return Path.Combine(machine, "LocalMachine", path.Replace('\\', '/').ToLowerInvariant());
        }

        // The default value of a key, or null when there is no such key.
        private string Value(string path)
        {
            string key = Key(path);
            if (!Directory.Exists(key))
                return null;
            // The default value is the one named "", and Single throws unless there is exactly
            // one; a key folder without values.xml makes Load throw.
            return XDocument.Load(Path.Combine(key, "values.xml")).Root.Elements("value").Single(v => (string)v.Attribute("name") == "").Value;
        }

        private string Entry(string runtime, string name)
        {
            // Suite entries are named by the suite's prefix plus a framework, optionally followed
            // by MVC3 or MVC4.
            return Value(Runtimes + runtime + @"\AssemblyFoldersEx\Syncfusion Essential Studio " + name);
        }

        // Every file of the layout with its content.
        private string Snapshot()
        {
            // Sorting makes the result independent of the order the file system lists files in,
            // and each path is followed by its content.
            return string.Join("\n", Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f)
                .Select(f => f + "\n" + File.ReadAllText(f)));
        }
    }
}
