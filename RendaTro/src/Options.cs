/*
 * Locates the client installation of a server API by checking two registry install keys and then a
 * fixed list of program-file folders, and finds a certificate file under a given path. It also
 * restores factory user settings and saves them, launches the external file comparison tool named
 * in user settings, and builds the per-user settings file path. SetDefaults and
 * GetFileComparisonUtility both work through Properties.Settings.Default, and
 * GetUserSettingsFilename builds on GetUserSettingsPath. The other methods stand alone and need no
 * call order.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Telerik.Windows.Controls;


namespace RendaTro
{
    /// <summary>
    /// This static class is used to provide user settings.
    /// </summary>
    public static class Options
    {
        /// <summary>
        /// Returns true when the operating system is 64-bit.
        /// </summary>
        private static bool IsWin64
        {
            // This reports the operating system's bitness, not the process's, so a 32-bit process
            // on 64-bit Windows still gets true and probes the 64-bit folders below.
            get { return Environment.Is64BitOperatingSystem; }
        }

        /// <summary>
        /// Returns the folder holding the API DLL, or null when nothing matches.
        /// Registry.LocalMachine opens the registry view that matches the process bitness. If
        /// either registry key exists, the fixed-folder probes are skipped entirely, even when no
        /// subkey could be opened.
        /// </summary>
        public static string GetTM1InstallDirectory()
        {
            string sTM1InstallPath = null;
            Microsoft.Win32.RegistryKey registryKey = null;
            if ((registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IBM\Cognos\TM1\Install")) != null)
            {
                // Only the first subkey that opens is used, and the break ends the loop. With
                // several installs, GetSubKeyNames order decides which one wins.
                foreach (String registrySubkey in registryKey.GetSubKeyNames())
                {
                    Microsoft.Win32.RegistryKey registryValue = registryKey.OpenSubKey(registrySubkey);
                    if (registryValue != null)
                    {
                        sTM1InstallPath = (String)registryValue.GetValue("InstallDir");

                        // For example, InstallDir "C:\X" gives "C:\X\Bin64" when C:\X\Bin64 holds
                        // the DLL. Otherwise it gives "C:\X\Bin", without checking that Bin
                        // exists.
                        if (File.Exists(sTM1InstallPath + @"\Bin64\TM1Api.dll"))
                        {
                            sTM1InstallPath = Path.Combine(sTM1InstallPath, @"Bin64");
                        }
                        else
                        {
                            sTM1InstallPath = Path.Combine(sTM1InstallPath, "Bin");
                        }
                        break;
                    }

                }
            }
            else if ((registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Applix\Install")) != null)
            {
                foreach (String registrySubkey in registryKey.GetSubKeyNames())
                {
                    Microsoft.Win32.RegistryKey registryValue = registryKey.OpenSubKey(registrySubkey);
                    if (registryValue != null)
                    {
                        sTM1InstallPath = (String)registryValue.GetValue("InstallDir");
                        if (File.Exists(sTM1InstallPath + @"\Bin64\TM1Api.dll"))
                        {
                            sTM1InstallPath = Path.Combine(sTM1InstallPath, @"Bin64");
                        }
                        else
                        {
                            sTM1InstallPath = Path.Combine(sTM1InstallPath, "Bin");
                        }
                        break;
                    }

                }
            }
            else if (IsWin64 && File.Exists(@"c:\Program Files\Ibm\Cognos\TM1_64\Bin64\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Ibm\Cognos\TM1_64\Bin64";
            }
            else if (IsWin64 && File.Exists(@"c:\Program Files\Ibm\Cognos\TM1_64\Bin\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Ibm\Cognos\TM1_64\Bin";
            }
            else if (File.Exists(@"c:\Program Files\Ibm\Cognos\TM1\Bin\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Ibm\Cognos\TM1\Bin";
            }
            else if (IsWin64 && File.Exists(@"c:\Program Files\Ibm\Cognos\TM1\Bin64\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Ibm\Cognos\TM1\Bin64";
            }
            else if (IsWin64 && File.Exists(@"c:\Program Files\Cognos\TM1_64\Bin64\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Cognos\TM1_64\Bin64";
            }
            else if (IsWin64 && File.Exists(@"c:\Program Files\Cognos\TM1_64\Bin\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Cognos\TM1_64\Bin";
            }
            else if (IsWin64 && File.Exists(@"c:\Program Files\Cognos\TM1\Bin64\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Cognos\TM1\Bin64";
            }
            else if (File.Exists(@"c:\Program Files\Cognos\TM1\Bin\TM1Api.dll"))
            {
                sTM1InstallPath = @"c:\Program Files\Cognos\TM1\Bin";
            }
            return sTM1InstallPath;
        }

        /// <summary>
        /// Accepts either a direct path to the .pem file or a folder to search. Returns "" rather
        /// than null when the input is null or empty or the file is not found.
        /// </summary>
        public static string GetApplixFileLocation(String sTM1InstallPath)
        {
            if (!String.IsNullOrEmpty(sTM1InstallPath))
            {
                // if the file is actually specified in TM1 Admin settings file location
                if (sTM1InstallPath.EndsWith("applixca.pem"))
                {
                    if (File.Exists(sTM1InstallPath))
                    {
                        return sTM1InstallPath;
                    }
                    return "";
                }

                // else look in the directory under the install
                String sPath = Path.Combine(sTM1InstallPath, @"bin\ssl\applixca.pem");

                if (File.Exists(sPath))
                {
                    return sPath;
                }

                sPath = Path.Combine(sTM1InstallPath, @"bin64\ssl\applixca.pem");
                if (File.Exists(sPath))
                {
                    return sPath;
                }

                // else perform a recursive search to find the file.
                DirectoryInfo diTop = new DirectoryInfo(sTM1InstallPath);

                // GetFiles with AllDirectories builds the whole list before the loop starts.
                // Exceptions it raises, such as for a missing folder or an unreadable subfolder,
                // reach the caller. The first match in enumeration order is returned.
                foreach (var fi in diTop.GetFiles("*", SearchOption.AllDirectories))
                {
                    if (fi.Name.ToLower() == "applixca.pem")
                    {
                        return fi.FullName;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// This method is used to effectively reset application settings so that the user may
        /// use "factory" settings.
        /// </summary>
        public static void SetDefaults()
        {
            // Only the settings listed here are reset. The file comparison utility, path and
            // parameter settings keep their values.
            Properties.Settings.Default.CognosGatewayURI = string.Empty;
            Properties.Settings.Default.DisplayControlObjects = false;
            Properties.Settings.Default.DisplayPrivateObjects = false;
            Properties.Settings.Default.MaxMembersToProcess = 25000;
            Properties.Settings.Default.NumSnapshotsToDisplay = 1;
            // SpecialFolder.Personal is the user's Documents folder.
            Properties.Settings.Default.DefaultSnapshotDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // snapshot options
            Properties.Settings.Default.ApplicationAction = "Ignore";
            Properties.Settings.Default.ApplicationContent = true;
            Properties.Settings.Default.ProcessAction = "Ignore";
            Properties.Settings.Default.SaveOnProcessCheckError = true;
            Properties.Settings.Default.ChoreAction = "Ignore";
            Properties.Settings.Default.CubeAction = "Ignore";
            Properties.Settings.Default.ViewAction = "Ignore";
            Properties.Settings.Default.ViewDataAction = "Ignore";
            Properties.Settings.Default.RuleAction = "Ignore";
            // Attributes is the only snapshot action whose default is not "Ignore".
            Properties.Settings.Default.AttributesAction = "OverwriteValues";
            Properties.Settings.Default.MembersAction = "Ignore";
            Properties.Settings.Default.SubsetAction = "Ignore";
            Properties.Settings.Default.DimensionAction = "Ignore";

            // migration options
            Properties.Settings.Default.NumMigrationPackagesToDisplay = 1;
            Properties.Settings.Default.OutputToMigrationPackageFile = false;
            Properties.Settings.Default.DefaultMigrationPackageDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            // Without Save, the defaults would last only in memory for the current run.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Removes double quotes so that a value cannot break out of its quoted argument.
        /// </summary>
        private static string StripQuotes(string value)
        {
            // Null passes through unchanged. String concatenation then treats it as empty, so a
            // null description becomes a pair of empty quotes, such as /dl "".
            return value == null ? value : value.Replace("\"", "");
        }

        /// <summary>
        /// Returns the started Process, which the caller then owns. Any failure while building the
        /// arguments or starting the process is logged and rethrown as a Win32Exception that keeps
        /// the original as its inner exception.
        /// </summary>
        public static Process GetFileComparisonUtility(string tempFileName1, string tempFileName2, string description1, string description2)
        {
            try
            {
                // get any user overrides
                string fileComparisonUtilityPath = Properties.Settings.Default.FileComparisonUtilityPath;
                // The leading space separates the user's parameters from the second quoted file
                // name. When the setting is empty, only a trailing space is left.
                string fileComparisonUtilityParams = " " + Properties.Settings.Default.FileComparisonUtilityParameters;
                string fileComparisonUtility = Properties.Settings.Default.FileComparisonUtility;
                // For example, files a.txt and b.txt with parameters "-x" give "a.txt" "b.txt" -x,
                // each file name in quotes. Any tool-specific title switches are appended after
                // the user's parameters.
                string arguments = "\"" + StripQuotes(tempFileName1) + "\" \"" + StripQuotes(tempFileName2) + "\"" + fileComparisonUtilityParams;
                Process p = new System.Diagnostics.Process();

                // Names match exactly and case-sensitively. For the two empty cases and for any
                // unlisted name, the descriptions are dropped and only the files and user
                // parameters are passed.
                switch (fileComparisonUtility)
                {
                    case "WinMerge":
                        {
                            var c = string.Empty;
                            c += " /dl \"" + StripQuotes(description1) + "\"";
                            c += " /dr \"" + StripQuotes(description2) + "\"";
                            arguments += c;
                            break;
                        }
                    case "BeyondCompare":
                        {
                            var b = string.Empty;
                            b += " /title1=\"" + StripQuotes(description1) + "\"";
                            b += " /title2=\"" + StripQuotes(description2) + "\"";
                            arguments += b;
                            break;
                        }
                    case "ExamDiff":
                        {
                            var e = string.Empty;
                            e += " /dn1:\"" + StripQuotes(description1) + "\"";
                            e += " /dn2:\"" + StripQuotes(description2) + "\"";
                            arguments += e;
                            break;
                        }
                    case "Notepad++":
                        {
                            break;
                        }
                    case "WinDiff":
                        {
                            break;
                        }
                }

                // The executable comes from the path setting, not from the utility name. An empty
                // path makes Start throw, and the catch below handles it.
                p.StartInfo.FileName = fileComparisonUtilityPath;
                p.StartInfo.Arguments = arguments;
                p.Start();
                return p;
            }
            catch (Exception x)
            {
                // Logging first keeps the original exception details, while the caller receives
                // the simpler configuration message.
                Log.WriteToErrorLog(x, null, EventLogEntryType.Error, null, 0);
                throw new System.ComponentModel.Win32Exception("File Comparison Utility is not correctly configured.", x);
            }
        }

        /// <summary>
        /// Returns the file name for the user settings file.
        /// </summary>
        /// <returns>Returns the fully qualified file name in string form.</returns>
        public static String GetUserSettingsFilename()
        {
            // For example, this gives "%APPDATA%" plus the fixed sub path from
            // GetUserSettingsPath, ending in "UserSettings.cfg".
            return System.IO.Path.Combine(GetUserSettingsPath(),"UserSettings.cfg");
        }

        /// <summary>
        /// Returns the path for the user settings file.
        /// </summary>
        /// <returns>Returns the path in string form. The user settings path is composed by taking the
        /// roaming application data folder and appending the \EvviTix\RendaTro sub path to it.
        /// </returns>
        public static String GetUserSettingsPath()
        {
            // This joins the sub path by plain concatenation and does not create the folder, so a
            // writer must create it before saving there.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\EvviTix\RendaTro";
        }

    }
}
