namespace RendaTro
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Superclass for connection info - used however we wish
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]

    public abstract class Connection : IComparable<Connection>, INotifyPropertyChanged
    {
        /// <summary>
        /// Each instance gets a fresh GUID here. DataContract deserialization skips field
        /// initializers, so a loaded connection whose saved data has no ID keeps a null id.
        /// </summary>
        private string id = Guid.NewGuid().ToString();

        public abstract ConnectionFrameworkType ConnectionFramework { get; }

        /// <summary>
        /// The attribute keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copy the handler first so that a subscriber leaving between the check and the call
            // can't leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]

        public string ID
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name
        {
            get;
            set;
        }
        //it is okay for this to be null - 
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<CompareViewDataDefn> ViewDataDefns
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the connection is the "source" (right side) or the destination (left side) connection
        /// </summary>
        public bool? IsSourceConnection
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves IsSourceConnection null. That property has no DataMember, so it is never saved.
        /// </summary>
        public Connection() { }

        public Connection(bool isSourceConnection)
        {
            this.IsSourceConnection = isSourceConnection;
        }

        public int CompareTo(Connection connection)
        {
            // A null or empty Name compares equal to everything. Otherwise this is
            // culture-sensitive string ordering.
            if (!string.IsNullOrEmpty(this.Name))
            {
                return this.Name.CompareTo(connection.Name);
            }
            else
            {
                return 0;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        public bool Equals(Connection connection)
        {
            // Matches on ID only. A null or empty id never matches, not even itself.
            if (!string.IsNullOrEmpty(this.id) && (this.id == connection.ID))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is being used for customize you form. Both hold a System.Windows.Visibility, typed
        /// object so that the connection classes load and serialize where WPF is absent.
        /// </summary>
        public object SourceVisibility { get; set; }
        /// <summary>
        /// This is being used for customize you form
        /// </summary>
        public object DestinationVisibility { get; set; }
    }
}
