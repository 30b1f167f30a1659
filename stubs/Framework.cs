// Stand-in for the Framework class of the suite maker's install library, which is not to be had
// here. It reads which .NET runtimes are installed from the runtime setup keys in the registry.
using Microsoft.Win32;

namespace Syncfusion.Install.Utils
{
    public static class Framework
    {
        private const string SetupPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";

        // The lowest Release value of the 4.0 runtime's setup key that means 4.5 is installed.
        private const int Release45 = 378389;

        public static bool IsFramework35Installed { get { return SetupValue(@"v3.5", "Install") == 1; } }

        public static bool IsFramework40Installed { get { return SetupValue(@"v4\Full", "Install") == 1; } }

        public static bool IsFramework45Installed { get { return SetupValue(@"v4\Full", "Release") >= Release45; } }

        // A missing key or value, or one that is not a DWORD, reads as 0.
        private static int SetupValue(string version, string name)
        {
            using (RegistryKey setup = Registry.LocalMachine.OpenSubKey(SetupPath + version))
            {
                object value = setup == null ? null : setup.GetValue(name);
                return value is int ? (int)value : 0;
            }
        }
    }
}
