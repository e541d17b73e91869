using System;
using System.IO;
using System.Xml.Serialization;

namespace RendaTro.Properties
{
    /// <summary>
    /// The user's options. Default is read once from Settings.xml in the user's application data
    /// folder (EvviTix\RendaTro); a missing or unreadable file, or a setting missing from it, gives
    /// the defaults below. Changes stay in memory until Save writes them all back.
    /// </summary>
    public sealed class Settings
    {
        private static readonly Settings _default = Load();

        public static Settings Default
        {
            get { return _default; }
        }

        #region Display and compare

        public bool DisplayControlObjects { get; set; } = false;
        public bool DisplayPrivateObjects { get; set; } = false;
        public bool ApplicationContent { get; set; } = true;
        public bool CompareObjectsAsync { get; set; } = false;

        /// <summary>
        /// Members a hierarchy or view may hold before it is refused; 0 means no limit.
        /// </summary>
        public int MaxMembersToProcess { get; set; } = 25000;
        public string CognosGatewayURI { get; set; } = string.Empty;

        #endregion

        #region Snapshots and migration packages

        public int NumSnapshotsToDisplay { get; set; } = 1;
        public int NumMigrationPackagesToDisplay { get; set; } = 1;
        public string DefaultSnapshotDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public string DefaultMigrationPackageDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public bool OutputToMigrationPackageFile { get; set; } = false;

        #endregion

        #region Migration

        /// <summary>
        /// Initial migrate actions per object kind, as MigrateActionType names.
        /// </summary>
        public string ApplicationAction { get; set; } = "Ignore";
        public string ProcessAction { get; set; } = "Ignore";
        public string ChoreAction { get; set; } = "Ignore";
        public string CubeAction { get; set; } = "Ignore";
        public string ViewAction { get; set; } = "Ignore";
        public string ViewDataAction { get; set; } = "Ignore";
        public string RuleAction { get; set; } = "Ignore";
        public string AttributesAction { get; set; } = "Ignore";
        public string MembersAction { get; set; } = "Ignore";
        public string SubsetAction { get; set; } = "Ignore";
        public string DimensionAction { get; set; } = "Ignore";

        public bool MigrateObjectsAsync { get; set; } = false;
        public bool MigrationLoggingEnabled { get; set; } = false;
        public bool SaveOnProcessCheckError { get; set; } = true;
        public bool RunServersParallel { get; set; } = false;

        /// <summary>
        /// Thread pool minimum for the asynchronous compare and migrate; 0 or less keeps the
        /// pool's own.
        /// </summary>
        public int MinThreads { get; set; } = 0;

        /// <summary>
        /// Oldest destination server version a migration accepts: 10.2, the first with the REST
        /// API.
        /// </summary>
        public int MigrateMinVersionMajor { get; set; } = 10;
        public int MigrateMinVersionMinor { get; set; } = 2;

        #endregion

        #region File comparison utility

        public string FileComparisonUtility { get; set; } = string.Empty;
        public string FileComparisonUtilityPath { get; set; } = string.Empty;
        public string FileComparisonUtilityParameters { get; set; } = string.Empty;

        #endregion

        #region Logging

        public bool ShowLogFileExceptions { get; set; } = false;
        public bool Debug { get; set; } = false;

        #endregion

        /// <summary>
        /// Writes every setting to the settings file, creating its folder when needed.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GetFilename()));
            using (var stream = File.Create(GetFilename()))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }

        private static Settings Load()
        {
            try
            {
                if (File.Exists(GetFilename()))
                {
                    using (var stream = File.OpenRead(GetFilename()))
                    {
                        return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                    }
                }
            }
            catch (Exception)
            {
                // An unreadable file gives the defaults; Save then replaces it.
            }
            return new Settings();
        }

        private static string GetFilename()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvviTix", "RendaTro", "Settings.xml");
        }
    }
}
