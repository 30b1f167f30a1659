/*
 * Writes and removes assembly-folder entries in the local machine registry for each .NET framework
 * version, each pointing at a folder under the install path that EssentialStudios reports. It also
 * records the chosen target framework in an XML file and can launch a toolbox installer. CreateKey
 * walks the framework subkeys and passes each AssemblyFoldersEx path to the two entry helpers,
 * which share the key field with it. DeleteKey removes the entries those helpers name. Each method
 * catches its own exceptions and writes the message to a log file in the working directory.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;

namespace MultiTargetManagerConsole
{
    public class MultiTargetManager
    {
        /// <summary>
        /// Shared by CreateKey and both entry helpers. Each helper reassigns it, so after a helper
        /// call it no longer holds the key CreateKey opened.
        /// </summary>
        private RegistryKey key;
        /// <summary>
        /// Each StudioPath call reads the registry again rather than caching per instance.
        /// </summary>
        private readonly EssentialStudios es = new EssentialStudios();

        #region Interface Methods

        /// This Method will change the Target Framework.
        /// It will change the Target Framework which can be choosed by the user.
        public void ChangeTargetFrameWorkVersion(string framework)
        {
            try
            {
                // A relative path resolves against the current working directory, not the
                // executable's folder.
                String path = "..\\InstallInfoGenerator\\InstallInfo.xml";

                // Create a new XmlDocument
                XmlDocument doc = new XmlDocument();

                // Load data
                doc.Load(path);

                // Get the Current Target FrameWork Version
                XmlNodeList currentFrameWorkVersion = doc.GetElementsByTagName("CurrentTargetFrameworkVersion");

                // Only the first matching element is changed. If there is none, this line throws,
                // Save is never reached, the file stays as it was and the catch logs the error.
                currentFrameWorkVersion[0].InnerText = framework;

                // Save the changes
                doc.Save(path);
            }
            catch (Exception e)
            {
                // The log is appended to when present, otherwise created. Each entry holds the
                // time, the exception message and a row of 65 asterisks, and every method repeats
                // this block.
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }
        }

        /// This Method will create the registry keys based on the framework version
        /// Framework Version
        public void CreateKey(string framework)
        {
            try
            {
                // Each version subkey under this key, such as v2.0.x or v4.0.x, has an
                // AssemblyFoldersEx child where the entries are written.
                string keyPath = @"SOFTWARE\Microsoft\.NETFramework";
                string tempPath = String.Empty;

                // Modified the algorithm for eg., if Target Frameworkversion is 4.0, install the dlls in 4.0 and else install the dlls in 2.0 and 4.x
                key =
                    Registry.LocalMachine.OpenSubKey(keyPath,
                                                                RegistryKeyPermissionCheck.ReadWriteSubTree,
                                                                RegistryRights.FullControl);
                // The helpers below reuse the field, so the .NETFramework key is kept here to be
                // closed at the end.
                RegistryKey frameworks = key;

                // GetSubKeyNames returns an array taken once, so reassigning the key field inside
                // the helpers does not change what this loop walks.
                if (key != null && key.GetSubKeyNames().Length > 0)
                {
                    //Loops through all the frameworks like v1.0, v2.0, v4.0
                    foreach (String ver in key.GetSubKeyNames())
                    {
                        // Targets other than 4.0 and 4.5 register under every v2.0.* subkey with
                        // their own number. For example, CreateKey("3.5") writes an entry ending
                        // in 3.5 whose value is the install path plus Assemblies\3.5. The trailing
                        // dot in the prefix means a bare v2.0 name does not match.
                        if (framework != "4.0" && framework != "4.5" && (ver.StartsWith("v2.0.")))
                        {
                            tempPath = keyPath + "\\" + ver + "\\AssemblyFoldersEx";
                            CreateSyncfusionEntries(tempPath, framework);
                        }
                        // This runs whatever framework was passed, so every CreateKey call writes
                        // the same 4.0 entry again. SetValue overwrites it, so repeated calls
                        // leave one entry.
                        if (ver.StartsWith("v4.0."))
                        {
                            tempPath = keyPath + "\\" + ver + "\\AssemblyFoldersEx";
                            CreateSyncfusionEntries(tempPath, "4.0");
                            // StudioPath is joined with no separator, so the stored path must end
                            // in a backslash for the folder to be found. Both MVC entries depend
                            // on this one MVC3 folder check.
                            if (Directory.Exists(es.StudioPath() + "Assemblies\\4.0\\MVC3"))
                            {
                                CreateSyncfusionMvcEntries(tempPath, "4.0", "MVC3");
                                CreateSyncfusionMvcEntries(tempPath, "4.0", "MVC4");
                            }
                        }
                        if (ver.StartsWith("v4.5."))
                        {
                            // 4.5 entries are written only when the Assemblies\4.5 folder exists.
                            // The 4.0 entry, by contrast, is registered without any folder check.
                            if (Directory.Exists(es.StudioPath() + "Assemblies\\4.5"))
                            {
                                tempPath = keyPath + "\\" + ver + "\\AssemblyFoldersEx";
                                CreateSyncfusionEntries(tempPath, "4.5");
                                if (Directory.Exists(es.StudioPath() + "Assemblies\\4.5\\MVC3"))
                                {
                                    CreateSyncfusionMvcEntries(tempPath, "4.5", "MVC3");
                                    CreateSyncfusionMvcEntries(tempPath, "4.5", "MVC4");
                                }

                            }
                        }
                    }
                }
                if (frameworks != null)
                    frameworks.Close();
            }
            catch (Exception e)
            {
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }
        }

        /// <summary>
        /// Writes one entry under the given AssemblyFoldersEx path: a subkey named with the fixed
        /// prefix plus the framework number. Its default value is the install path plus Assemblies\
        /// and the framework, so framework 4.5 gives Assemblies\4.5. CreateSubKey opens the subkey
        /// if it already exists, so a repeat call only overwrites the value. The name begins with
        /// the prefix DeleteKey matches, so every entry written here is removed on the next delete
        /// pass.
        /// </summary>
        public void CreateSyncfusionEntries(String tempPath, string framework)
        {
            try
            {
                // The key field is overwritten here, which is why CreateKey keeps its own
                // reference to the parent.
                key =
                   Registry.LocalMachine.OpenSubKey(tempPath,
                                                                                RegistryKeyPermissionCheck.ReadWriteSubTree,
                                                                                RegistryRights.FullControl);
                // If the AssemblyFoldersEx key does not exist, the open returns null and this line
                // throws; the catch logs it and no entry is written. Both keys are closed when done.
                using (RegistryKey parent = key)
                using (key = key.CreateSubKey("Syncfusion Essential Studio " + framework))
                    key.SetValue("", es.StudioPath() + @"Assemblies\" + framework, RegistryValueKind.String);
            }
            catch (Exception e)
            {
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }
        }

        /// <summary>
        /// Same pattern as CreateSyncfusionEntries, with an MVC subfolder added. Framework 4.0 and
        /// MVC "MVC3" give a subkey named with the prefix plus "4.0 MVC3", whose value is the
        /// install path plus Assemblies\4.0\MVC3.
        /// </summary>
        public void CreateSyncfusionMvcEntries(String tempPath, string framework, string MVC)
        {
            try
            {
                key =
                   Registry.LocalMachine.OpenSubKey(tempPath,RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);

                // A missing parent key is skipped here, and any other failure is logged. Both keys
                // are closed when done.
                using (RegistryKey parent = key)
                {
                    // The field moves to the child here, while the outer using still disposes the
                    // parent through its own variable.
                    if (key != null)
                        key = key.CreateSubKey("Syncfusion Essential Studio " + framework + " " + MVC);

                    // A using block over a null reference is allowed and disposes nothing, so a
                    // null child falls through quietly.
                    using (key)
                        if (key != null)
                            key.SetValue("", es.StudioPath() + @"Assemblies\" + framework + @"\" + MVC, RegistryValueKind.String);
                }
            }
            catch (Exception e)
            {
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }
        }


        /// This Method will create the registry keys for Silverlight for Phone based on the framework version
        /// Framework Version
        public void CreateSilverlightforPhoneKey(string frameworkVersion)
        {
            try
            {
                RegistryKey frameWorkKey;
                string frameworkPath = string.Empty;

                // Only "4.0" does anything; every other version returns without touching the
                // registry.
                if (frameworkVersion == "4.0")
                {
                    frameworkPath = @"SOFTWARE\Microsoft\Microsoft SDKs\Silverlight for Phone\v4.0\AssemblyFoldersEx";
                    frameWorkKey = Registry.LocalMachine.OpenSubKey(frameworkPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);

                    if (frameWorkKey != null)
                    {
                        // The entry uses a different prefix from the .NET entries, so DeleteKey
                        // leaves it alone. DeleteSilverlightforPhoneKey removes it because that
                        // method matches the prefix's first word anywhere in the name.
                        frameWorkKey = frameWorkKey.CreateSubKey("Syncfusion Controls " + frameworkVersion);
                        if (frameWorkKey != null)
                            frameWorkKey.SetValue("", es.StudioPath() + @"assemblies\" + frameworkVersion, RegistryValueKind.String);
                    }
                }

            }
            catch (Exception e)
            {
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }

        }

        /// This Method will delete the registry keys for Silverlight for Phone for all Framework versions
        public void DeleteSilverlightforPhoneKey()
        {
            try
            {
                RegistryKey frameWorkKey;
                string keyPath = @"SOFTWARE\Microsoft\Microsoft SDKs\Silverlight for Phone";

                frameWorkKey = Registry.LocalMachine.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);

                // Walks every version subkey of the phone SDK key, not just v4.0, so entries under
                // any SDK version are cleared.
                if (frameWorkKey != null && frameWorkKey.GetSubKeyNames().Length > 0)
                {
                    foreach (string s in frameWorkKey.GetSubKeyNames())
                    {
                        string tempPath = keyPath + "\\" + s + "\\AssemblyFoldersEx";
                        // Version subkeys without an AssemblyFoldersEx child open as null and are
                        // skipped by the check below.
                        frameWorkKey = Registry.LocalMachine.OpenSubKey(tempPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                        if (frameWorkKey != null && frameWorkKey.GetSubKeyNames().Length > 0)
                        {
                            foreach (string ToDelete in frameWorkKey.GetSubKeyNames())
                            {
                                // The match is a case-insensitive substring test, so any name
                                // containing the word is removed, whatever its prefix or position.
                                if (ToDelete.ToLower().Contains("syncfusion"))
                                {
                                    // Deleting here does not disturb the loop, which runs over the
                                    // name array fetched before it started.
                                    frameWorkKey.DeleteSubKeyTree(ToDelete);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }

        }

        /// This Method will delet the key based on the framework version from SOFTWARE\Microsoft\.NETFramework\AssemblyFoldersEx
        public void DeleteKey()
        {
            try
            {
                RegistryKey frameWorkKey;
                string keyPath = @"SOFTWARE\Microsoft\.NETFramework";
                string tempPath = String.Empty;

                // Mirrors CreateKey's walk: every framework version subkey is visited, whichever
                // framework was set before.
                frameWorkKey = Registry.LocalMachine.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
                if (frameWorkKey != null && frameWorkKey.GetSubKeyNames().Length > 0)
                {
                    foreach (String fv in frameWorkKey.GetSubKeyNames())
                    {
                        tempPath = keyPath + "\\" + fv + "\\AssemblyFoldersEx";

                        // The variable is reused for each child key, so the key it holds, the parent
                        // on the first pass and the previous child after that, is closed first.
                        if (frameWorkKey != null)
                            frameWorkKey.Close();
                        // A framework subkey with no AssemblyFoldersEx child opens as null and is
                        // skipped.
                        frameWorkKey = Registry.LocalMachine.OpenSubKey(tempPath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);

                        if (frameWorkKey != null && frameWorkKey.GetSubKeyNames().Length > 0)
                        {
                            foreach (String s in frameWorkKey.GetSubKeyNames())
                            {
                                // Matches the prefix that both entry helpers write,
                                // case-insensitively and anywhere in the name, so plain entries
                                // and MVC entries such as "4.0 MVC3" both go. The phone entries
                                // use a different prefix and stay.
                                if (s.ToLower().Contains("syncfusion essential studio "))
                                {
                                    frameWorkKey.DeleteSubKeyTree(s);
                                }
                            }
                        }
                    }
                }
                // The last key opened, the parent when the loop did not run.
                if (frameWorkKey != null)
                    frameWorkKey.Close();
            }
            catch (Exception e)
            {
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }
        }

        /// This Method will Configure the Syndusion Toolbox
        public void ToolboxConfiguration(string arguments)
        {
            // Resolved against the working directory, like the XML path.
            string binaryPath = "..\\ToolBoxInstallers\\SyncfusionToolboxInstaller.exe";

            try
            {
                Process p = new Process();
                var pStartInfo = new ProcessStartInfo();
                pStartInfo.FileName = binaryPath;
                pStartInfo.Arguments = arguments;

                // Output redirection requires UseShellExecute to be false, otherwise Start throws.
                // CreateNoWindow also only applies in this mode.
                pStartInfo.UseShellExecute = false;
                pStartInfo.RedirectStandardOutput = true;
                p.StartInfo = pStartInfo;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.CreateNoWindow = true;

                if (p != null)
                {
                    // Start returns once the process is launched, without waiting for it to
                    // finish. A missing executable throws here and is logged.
                    p.Start();
                }
            }
            catch (Exception e)
            {
                if (File.Exists("MultiTargetManager.log"))
                    File.AppendAllText("MultiTargetManager.log", "\r\n\r\nDate Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
                else
                    File.WriteAllText("MultiTargetManager.log", "Date Time : " + DateTime.Now + "\r\n\r\nError Details : " + e.Message + "\r\n\r\n" + new string('*', 65));
            }
        }
        #endregion
    }
}
