/*
 * Takes the target framework from the first argument, records it in the XML file, removes every
 * registered entry, then registers entries again for that target.
 */
using System;
using Microsoft.Win32;

using Syncfusion.Install.Utils;

namespace MultiTargetManagerConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            // With no arguments or an empty first argument, nothing is changed.
            if (args.Length > 0 && args[0] != string.Empty)
            {
                //Initialize
                MultiTargetManager mta = new MultiTargetManager();

                string framework = args[0];

                //Call the change of Target Framework Version
                mta.ChangeTargetFrameWorkVersion(framework);

                //Call the Delete method
                mta.DeleteKey();

                // Entries are deleted before this point, so entries from an earlier target are
                // gone. "2.0" writes only a 2.0 entry under v2.0 keys, though CreateKey still adds
                // the 4.x entries.
                if (framework == "2.0")
                {
                    mta.CreateKey(framework);
                }
                else
                {
                    // Each set flag runs its own CreateKey. Only the 3.5 call writes under v2.0
                    // keys; the 4.0 and 4.5 calls rewrite the same 4.x entries.
                    if (Framework.IsFramework35Installed)
                    {
                        mta.CreateKey("3.5");
                    }
                    if (Framework.IsFramework40Installed)
                    {
                        mta.CreateKey("4.0");
                    }
                    if (Framework.IsFramework45Installed)
                    {
                        mta.CreateKey("4.5");

                    }
                }
            }
        }
    }
}
