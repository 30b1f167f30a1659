/*
 * Looks up an install folder in the local machine registry: the default value of a subkey, named
 * by the running assembly's version, under a fixed installed-versions key.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
namespace MultiTargetManagerConsole
{
    /// This class is used to fetch the installed version of the Essential Studio
    public class EssentialStudios
    {
        private static readonly string CurrentVersions = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private const string StudioLocation = @"SOFTWARE\Syncfusion\Essential Suite\InstalledVersions";
        /// <summary>
        /// Static, so it keeps the last result across calls. A missing version key returns the
        /// earlier path or the empty string. A missing or non-string default value sets it to null.
        /// </summary>
        private static string _path = string.Empty;

        public string StudioPath()
        {
            RegistryKey installedVersions = Registry.LocalMachine.OpenSubKey(StudioLocation);
            if (installedVersions != null)
            {
                RegistryKey installedVersion = Registry.LocalMachine.OpenSubKey(StudioLocation + @"\" + CurrentVersions);
                if (installedVersion != null)
                {
                    _path = installedVersion.GetValue("") as string;
                    installedVersion.Close();
                }
                installedVersions.Close();
            }

            return _path;
        }

        public String CurrentVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

    }
}
