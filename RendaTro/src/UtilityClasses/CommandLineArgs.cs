using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace RendaTro.UtilityClasses
{
    /// <summary>
    /// A run from the command line instead of the main window: "-s -f file" takes a snapshot as
    /// the snapshot settings file describes, "-split" also writes each definition to a file of its
    /// own, and "-command cmd" runs a command once the snapshot is saved.
    /// </summary>
    public class CommandLineArgs
    {
        /// <summary>
        /// "snapshot" for -s; any other value does nothing.
        /// </summary>
        public string Operation { get; set; }
        public string SourceFileName { get; set; }
        public bool SplitFiles { get; set; }

        /// <summary>
        /// Run through cmd.exe in the snapshot's folder; when empty, the command saved in the
        /// settings file is run, if any.
        /// </summary>
        public string PostExecuteCommand { get; set; }

        /// <summary>
        /// Takes the snapshot: the connection's objects are loaded and saved by the snapshot code
        /// the Snapshot window uses, with its progress window, but the main window is not shown.
        /// Failures are logged.
        /// </summary>
        public void Run()
        {
            if (Operation != "snapshot")
            {
                return;
            }
            try
            {
                // Check the lite version expiration date.
                if (Utils.IsTrialExpired())
                {
                    Log.WriteToErrorLog("Snapshot from \"" + SourceFileName + "\" not taken: feature not available in lite version");
                    return;
                }

                var mainWindow = new MainWindow();
                Snapshot snapshot = mainWindow.LoadSnapshotProfile(SourceFileName);
                snapshot.Save(mainWindow.LoadSnapshotTreeItems(snapshot.SelectedConnection));

                if (SplitFiles)
                {
                    WriteDefinitionFiles(snapshot);
                }

                string command = string.IsNullOrEmpty(PostExecuteCommand) ? snapshot.PostExecuteCommand : PostExecuteCommand;
                if (!string.IsNullOrEmpty(command))
                {
                    Process.Start(new ProcessStartInfo("cmd.exe", "/c " + command) { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = snapshot.Directory }).WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex, "Snapshot from \"" + SourceFileName + "\" failed");
            }
        }

        /// <summary>
        /// Writes each definition as JSON to a numbered file in a folder named after the snapshot
        /// beside its file, one subfolder per kind of object.
        /// </summary>
        private static void WriteDefinitionFiles(Snapshot snapshot)
        {
            string folder = Path.Combine(snapshot.Directory, snapshot.SnapshotName);
            int number = 0;
            foreach (CompareDefn compareDefn in snapshot.CompareDefns)
            {
                string kind = compareDefn.ObjectDefn != null ? compareDefn.ObjectDefn.GetType().Name : compareDefn.GetType().Name;
                string name = (++number).ToString("00000") + (compareDefn.ObjectDefn != null ? " " + CompareDefn.GetDescriptiveName(compareDefn.ObjectDefn) : string.Empty);
                name = new string(name.Select(x => Path.GetInvalidFileNameChars().Contains(x) ? '_' : x).ToArray()).Trim();
                Directory.CreateDirectory(Path.Combine(folder, kind));
                File.WriteAllText(Path.Combine(folder, kind, name + ".tcs"), JsonConvert.SerializeObject(compareDefn, Formatting.Indented));
            }
        }
    }
}
