namespace RendaTro {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Windows;
    using System.Xaml;
    using System.Xml;


    /// <summary>
    /// Connections to TM1 servers that are user defined and stored in the Connections.cfg file (in the \EvviTix\RendaTro  user folder).   Also the local snapshots (in the Snapshots.xml file)
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(TM1Connection))]
    [KnownType(typeof(ESObjects.ESView))]
    [KnownType(typeof(ESObjects.ESViewDefn))]
    public class Connections
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Version { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public SortedObservableCollection<Connection> Items = new SortedObservableCollection<Connection>();  // must be public for serialization to work

        /// <summary>
        /// Static and shared by all instances; GetAllConnections only overwrites them when a count
        /// is passed, so a later call with null counts reuses the last values given.
        /// </summary>
        static int _numSnapshotsToLoad = 0;
        static int _numMigrationPackagesToLoad = 0;
        static string _serverConnectionsPath;
        static string _serverConnectionsFilename;

        public Connections()
        {
            // Each new instance resets these static paths, so SaveConnections and
            // LoadServerConnections only have a file name once some Connections object has been
            // constructed.
            _serverConnectionsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EvviTix\\RendaTro";
            _serverConnectionsFilename = _serverConnectionsPath + "\\Connections.cfg";
        }

        /// <summary>
        /// Whether the specified connection already exist in the list
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool Exists(Connection connection)
        {
            // A null connection is never reported as existing. Matching uses Connection.Equals,
            // not ID.
            bool exists = false;
            if (connection != null)
            {
                foreach (Connection item in this.Items)
                {
                    if (connection.Equals(item))
                    {
                        exists = true;
                        break;
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Replace connection with matching ID with specified connection
        /// </summary>
        /// <param name="newConnection"></param>
        /// <returns></returns>
        public void Replace(Connection newConnection)
        {
            // Only the first item with the same ID is replaced, and nothing is added when no ID
            // matches. The loop breaks straight after changing the collection, so the enumerator
            // is never advanced past the change.
            if (newConnection != null)
            {
                foreach (Connection item in this.Items)
                {
                    if (item.ID == newConnection.ID)
                    {
                        this.Items.Remove(item);
                        this.Items.Add(newConnection);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Encrypt the passwords in connections items before saving or decrypt them after loading
        /// </summary>
        /// <param name="connections"></param>
        /// <returns></returns>
        static void EncryptOrDecryptPasswords(Connections connections, bool encrypt)
        {
            // Works in place on the Password of each TM1Connection; other connection types and
            // empty passwords are left untouched.
            if (connections != null && connections.Items != null)
            {
                // Encrypt or decrypt passwords
                foreach (Connection item in connections.Items)
                {
                    if (item is TM1Connection)
                    {
                        TM1Connection tm1Connection = item as TM1Connection;
                        if ((!string.IsNullOrEmpty(tm1Connection.Password)))
                        {
                            tm1Connection.Password = encrypt ? RenneNia.CryptoUtils.Encrypt(tm1Connection.Password) : RenneNia.CryptoUtils.Decrypt(tm1Connection.Password);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Save the connections to the default location
        /// </summary>
        /// <param name="connections"></param>
        /// <returns></returns>
        public static void SaveConnections(Connections connections)
        {
            // Any failure is logged and shown to the user instead of being thrown, so callers
            // cannot tell whether the save succeeded.
            try
            {
                // Make sure that the directory exists
                if (!Directory.Exists(_serverConnectionsPath))
                {
                    Directory.CreateDirectory(_serverConnectionsPath);
                }

                // Delete the current Connections.cfg file
                if (File.Exists(_serverConnectionsFilename))
                {
                    // The old file is deleted before the new one is written, so a failure during
                    // serialization leaves no Connections.cfg on disk.
                    File.Delete(_serverConnectionsFilename);
                }

                // Set the version
                connections.Version = string.Format("{0}.{1}", MainWindow.ApplicationVersion.Major, MainWindow.ApplicationVersion.Minor) ;

                // Encrypt the passwords
                EncryptOrDecryptPasswords(connections, true);

                using (FileStream fs = File.Open(_serverConnectionsFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(Connections));
                    serializer.WriteObject(fs, connections);
                }

                // undo encryption so user can see the unencrypted passwords
                EncryptOrDecryptPasswords(connections, false);
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex);
                MessageBox.Show("Unable to save the connections. Error received: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns all the connections including the snapshot and migration package connections along with the server connections
        /// </summary>
        /// <param name="serverConnections"></param>
        /// <param name="numSnapshotsToLoad"></param>
        /// <returns></returns>
        public static Connections GetAllConnections(Connections serverConnections, int? numSnapshotsToLoad = null, int? numMigrationPackagesToLoad = null)
        {
            // A null count keeps the previous static value, and zero turns that kind of loading
            // off.
            if (numSnapshotsToLoad != null)
            {
                _numSnapshotsToLoad = numSnapshotsToLoad.Value;
            }
            if (numMigrationPackagesToLoad != null)
            {
                _numMigrationPackagesToLoad = numMigrationPackagesToLoad.Value;
            }
            // A fresh container is returned, but the server connection objects themselves are
            // shared with serverConnections, not copied.
            Connections allConnections = new Connections();

            if (serverConnections != null && serverConnections.Items.Count > 0)
            {
                foreach (Connection serverConnetion in serverConnections.Items)
                {
                    allConnections.Items.Add(serverConnetion);
                }
            }
            // Snapshot and migration package loading failures are only logged, so the server
            // connections are still returned.
            if (_numSnapshotsToLoad > 0)
            {
                // Load the snapshot connections
                try
                {
                    LoadSnapshotConnections(ref allConnections);
                }
                catch (Exception ex)
                {
                    Log.WriteToErrorLog(ex);
                }
            }

            if (_numMigrationPackagesToLoad > 0)
            {
                // Load the migration packages
                try
                {
                    LoadMigrationPackageConnections(ref allConnections);
                }
                catch (Exception ex)
                {
                    Log.WriteToErrorLog(ex);
                }
            }
            return allConnections;
        }

        /// <summary>
        /// Load the saved server connections.
        /// </summary>
        /// <returns>Server connections</returns>
        private static Connections LoadServerConnections()
        {
            Connections connections = new Connections();
            // A missing file gives an empty Connections with a null Version; one that cannot be
            // deserialized gives an empty Connections with the current version.
            if (File.Exists(_serverConnectionsFilename))
            {
                using (FileStream fs = File.Open(_serverConnectionsFilename, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(Connections));
                        connections = (Connections)serializer.ReadObject(fs);
                    }
                    catch (Exception ex)
                    {
                        // version of saved connections do not match the current version of the executable assembly
                        Log.WriteToErrorLog(ex);
                        connections = new Connections();
                        connections.Version = typeof(Connections).Assembly.GetName().Version.ToString(2);
                    }
                }
            }
            return connections;
        }

        /// <summary>
        /// Load the only the server connections so that the user can save them (password encryption issue).
        /// </summary>
        /// <returns></returns>
        public static Connections GetServerConnections()
        {
            Connections serverConnections = LoadServerConnections();
            // A null Version, from a missing file, is treated as "0.0".
            Version version = new Version(serverConnections.Version ?? "0.0");
            // Any version below 4.5, for example 3.6 or 4.2, gets re-saved.
            if (version < new Version(4, 5))
            {
                // From V4.5 on the version number allows only the password to be encrypted.  Older versions of connection get encrypted by saving them
                SaveConnections(serverConnections);
            }
            else
            {
                // decrypt the passwords when read from file
                EncryptOrDecryptPasswords(serverConnections, false);
            }
            return serverConnections;
        }

        /// <summary>
        /// Add a connection
        /// </summary>
        /// <param name="connection"></param>
        public void Add(Connection connection)
        {
            if (connection is SnapshotConnection)
            {
                // A display limit of 0 turns snapshot connections off completely.
                if (Properties.Settings.Default.NumSnapshotsToDisplay == 0)
                {
                    return;
                }

                // Uses > rather than >=, so up to limit+1 snapshot connections can be added. Other
                // connection types, including migration packages, are not limited here.
                if (this.Items.Count(x => x is SnapshotConnection) > Properties.Settings.Default.NumSnapshotsToDisplay)
                {
                    return;
                }
            }

            this.Items.Add(connection);
        }

        /// <summary>
        /// Remove a connection
        /// </summary>
        /// <param name="connection"></param>
        public void Remove(Connection connection)
        {
            if (this.Items.Contains(connection))
            {
                this.Items.Remove(connection);
            }
        }

        /// <summary>
        /// Newest entries are assumed to be at the end of the file; it reads backwards and stops
        /// after _numSnapshotsToLoad added connections.
        /// </summary>
        static void LoadSnapshotConnections(ref Connections connections)
        {
            // Load the snapshots from the snapshots xml file
            if (File.Exists(GetSnapshotsXMLFilePath()))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the XML load from fetching external DTDs or entities.
                doc.XmlResolver = null;
                doc.Load(GetSnapshotsXMLFilePath());
                if (doc.DocumentElement != null)
                {
                    int numConnections = 0;
                    // Load last saved snapshots from the bottom up
                    XmlNodeList snapshots = doc.DocumentElement.SelectNodes("*");
                    for (int i = snapshots.Count - 1; i >= 0; i--)
                    {
                        // Only entries that are actually added count toward the limit, so skipped
                        // ones (no name, no path, or missing file) do not use up a slot.
                        if (numConnections >= _numSnapshotsToLoad)
                        {
                            break;
                        }

                        XmlNode snapshot = snapshots[i];

                        // Get the name and path
                        string name = string.Empty;
                        string path = string.Empty;
                        XmlAttribute att;
                        att = (XmlAttribute)snapshot.Attributes.GetNamedItem("SnapshotName");
                        if (att != null)
                        {
                            name = att.Value;
                        }
                        att = (XmlAttribute)snapshot.Attributes.GetNamedItem("FullPath");
                        if (att != null)
                        {
                            path = att.Value;
                        }
                        // Entries whose snapshot file no longer exists on disk are skipped without
                        // any message.
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            try
                            {
                                SnapshotConnection snapshotConnection = new SnapshotConnection();
                                snapshotConnection.Name = name;
                                snapshotConnection.SnapshotPath = path;

                                connections.Add(snapshotConnection);
                                numConnections++;
                            }
                            catch (Exception exc)
                            {
                                Log.WriteToErrorLog(exc, "Error loading snapshot [" + name + "]");
                                continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the path to the Snapshots.xml file, in the current user's profile folder
        /// </summary>
        /// <returns></returns>
        public static string GetSnapshotsXMLFilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EvviTix\\RendaTro\\Snapshots.xml";
        }

        /// <summary>
        /// Returns the path to the MigrationPackages.xml file, in the current user's profile folder
        /// </summary>
        /// <returns></returns>
        public static string GetMigrationPackagesXMLFilePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EvviTix\\RendaTro\\MigrationPackages.xml";
        }

        /// <summary>
        /// Works the same way as LoadSnapshotConnections, but reads the migration package attribute
        /// names. The package path is stored in SnapshotPath.
        /// </summary>
        static void LoadMigrationPackageConnections(ref Connections connections)
        {
            // Load the migration packages from the migrationpackages xml file
            string filePath = GetMigrationPackagesXMLFilePath();
            if (File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filePath);
                if (doc.DocumentElement != null)
                {
                    int numConnections = 0;
                    // Load last saved migration packages from the bottom up
                    XmlNodeList packages = doc.DocumentElement.SelectNodes("*");
                    for (int i = packages.Count - 1; i >= 0; i--)
                    {
                        if (numConnections >= _numMigrationPackagesToLoad)
                        {
                            break;
                        }

                        XmlNode package = packages[i];

                        // Get the name and path
                        string name = string.Empty;
                        string path = string.Empty;
                        XmlAttribute att;
                        att = (XmlAttribute)package.Attributes.GetNamedItem("MigrationPackageName");
                        if (att != null)
                        {
                            name = att.Value;
                        }
                        att = (XmlAttribute)package.Attributes.GetNamedItem("MigrationPackageFullPath");
                        if (att != null)
                        {
                            path = att.Value;
                        }
                        if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(path) && File.Exists(path))
                        {
                            try
                            {
                                var migrationPackageConnection = new MigrationPackageConnection();
                                migrationPackageConnection.Name = name;
                                migrationPackageConnection.SnapshotPath = path;

                                connections.Add(migrationPackageConnection);
                                numConnections++;
                            }
                            catch (Exception exc)
                            {
                                Log.WriteToErrorLog(exc, "Error loading migration package [" + name + "]");
                                continue;
                            }
                        }
                    }
                }
            }
        }
    }
}
