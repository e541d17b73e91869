/*
 * Holds the settings for reaching a TM1 server as a serializable, bindable Connection, and turns
 * them into an ESConfig for the connection layer. Each stored setting sits in a private field
 * behind a property whose setter raises OnPropertyChanged, and the data-contract attributes decide
 * which settings are written out. GetESConfig copies the current values one by one and maps the
 * connection method onto an authentication-type string. After deserialization, a hook swaps a
 * connection method marked Obsolete for the member that its EnumMember value names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESObjects;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using RenneNia;

namespace RendaTro
{
    [DataContract(Namespace = ""), Serializable]
    [KnownType(typeof(TM1Connection))]
    public class TM1Connection : Connection
    {
        #region Private fields

        /// <summary>
        /// Each string setting starts as an empty string when the constructor builds the object;
        /// data-contract deserialization skips field initializers, so members missing from the
        /// stream come back as null rather than empty.
        /// </summary>
        private string _url = "";
        private string _tm1InstallDir = "";
        private string _adminHost = "";
        private string _serverName = "";
        private string _username = "";
        private string _password = "";
        private string _camNamespace = "";
        private string _certFile = "";
        private string _certID = "";
        private string _cognosGatewayURI = "";
        private string _odataURI = "";
        private string _logFormat = "";
        private string _configVersion = "";
        private string _proxy = "";
        private string _traceFile = "";
        private string _logFile = "";
        /// <summary>
        /// The enum's zero value is its default, which EmitDefaultValue = false leaves out of the
        /// serialized form; on load it reads back as that same zero value.
        /// </summary>
        private TM1ConnectionType _tm1ConnectionMethod;
        private bool _useOData;
        private bool _enableLogging;

        #endregion
        /// <summary>
        /// Builds a new ESConfig on each call, so later changes to this connection do not reach a
        /// config already returned; the nested RenneNia.TM1Connection is a separate type from this
        /// class despite the shared name.
        /// </summary>
        public ESConfig GetESConfig()
        {
            ESConfig retVal = new ESConfig();
            retVal.TM1Connection = new RenneNia.TM1Connection();
            retVal.TM1Connection.AdminHost = this.AdminHost;
            retVal.TM1Connection.TM1Server = this.ServerName;
            retVal.TM1Connection.UserName = this.Username;
            retVal.TM1Connection.Password = this.Password;
            retVal.TM1Connection.CamNamespace = this.CAMNamespace;
            retVal.TM1Connection.CertFile = this.CertFile;
            retVal.TM1Connection.CertID = this.CertID;
            retVal.TM1Connection.TM1InstallDirectory = this.TM1InstallationDirectory;
            retVal.TM1Connection.CamUri = this.CognosGatewayURI;
            retVal.TM1Connection.ODATAUrl = this.ODataURI;
            // ConnectionType gets the same fixed text on every call, whatever UseOData holds.
            retVal.TM1Connection.ConnectionType = "TM1OData";
            retVal.EnableLogging = this.EnableLogging;
            retVal.LogFormat = this.LogFormat;
            retVal.ConfigVersion = this.ConfigVersion;
            retVal.Proxy = this.Proxy;
            retVal.TraceFile = this.TraceFile;
            retVal.LogFile = this.LogFile;

            // The three CAMNamespace variants all give CAMNamespace and the three CAMPassport
            // variants give CAMPassport, so CAMPassportUserPrompted, for example, yields
            // CAMPassport. Any value not listed falls through to Basic.
            switch (this.TM1ConnectionMethod)
            {
                case TM1ConnectionType.CAMNamespaceIntegrated:
                case TM1ConnectionType.CAMNamespacePredefined:
                case TM1ConnectionType.CAMNamespaceUserPrompted:
                    retVal.TM1Connection.AuthType = "CAMNamespace";
                    break;

                case TM1ConnectionType.CAMPassportIntegrated:
                case TM1ConnectionType.CAMPassportPredefined:
                case TM1ConnectionType.CAMPassportUserPrompted:
                    retVal.TM1Connection.AuthType = "CAMPassport";
                    break;

                case TM1ConnectionType.TM1Predefined:
                    retVal.TM1Connection.AuthType = "Predefined";
                    break;
                case TM1ConnectionType.TM1Integrated:
                    retVal.TM1Connection.AuthType = "Integrated";
                    break;

                default:
                    retVal.TM1Connection.AuthType = "Basic";
                    break;
            }


            return (retVal);
        }

        /// <summary>
        /// Always reports TM1, whatever the stored settings hold.
        /// </summary>
        public override ConnectionFrameworkType ConnectionFramework { get { return (ConnectionFrameworkType.TM1); } }

        #region properties
        /// <summary>
        /// Each setter below stores the value and then raises OnPropertyChanged with the property's
        /// own name. There is no check for an unchanged value, so bound views refresh on every
        /// assignment. The name passed must match the property name exactly, or bindings on that
        /// property will not update.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public TM1ConnectionType TM1ConnectionMethod
        {
            get { return (_tm1ConnectionMethod); }
            set
            {
                _tm1ConnectionMethod = value;
                OnPropertyChanged("TM1ConnectionMethod");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String URL
        {
            get { return (_url); }
            set
            {
                _url = value;
                OnPropertyChanged("URL");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String AdminHost
        {
            get { return (_adminHost); }
            set
            {
                _adminHost = value;
                OnPropertyChanged("AdminHost");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String ServerName
        {
            get { return (_serverName); }
            set
            {
                _serverName = value;
                OnPropertyChanged("ServerName");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String Username
        {
            get { return (_username); }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }
        /// <summary>
        /// Serialized like the other members, so the saved form of this object holds the password
        /// as it was given.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String Password
        {
            get { return (_password); }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String CAMNamespace
        {
            get { return (_camNamespace); }
            set
            {
                _camNamespace = value;
                OnPropertyChanged("CAMNamespace");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String CertFile
        {
            get { return (_certFile); }
            set
            {
                _certFile = value;
                OnPropertyChanged("CertFile");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String CertID
        {
            get { return (_certID); }
            set
            {
                _certID = value;
                OnPropertyChanged("CertID");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String TM1InstallationDirectory
        {
            get { return (_tm1InstallDir); }
            set
            {
                _tm1InstallDir = value;
                OnPropertyChanged("TM1InstallationDirectory");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String CognosGatewayURI
        {
            get { return (_cognosGatewayURI); }
            set
            {
                _cognosGatewayURI = value;
                OnPropertyChanged("CognosGatewayURI");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String Proxy
        {
            get { return (_proxy); }
            set
            {
                _proxy = value;
                OnPropertyChanged("Proxy");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String LogFormat
        {
            get { return (_logFormat); }
            set
            {
                _logFormat = value;
                OnPropertyChanged("LogFormat");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String ConfigVersion
        {
            get { return (_configVersion); }
            set
            {
                _configVersion = value;
                OnPropertyChanged("ConfigVersion");
            }
        }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String TraceFile
        {
            get { return (_traceFile); }
            set
            {
                _traceFile = value;
                OnPropertyChanged("TraceFile");
            }
        }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String LogFile
        {
            get { return (_logFile); }
            set
            {
                _logFile = value;
                OnPropertyChanged("LogFile");
            }
        }

        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public String ODataURI
        {
            get { return (_odataURI); }
            set
            {
                _odataURI = value;
                OnPropertyChanged("ODataURI");
            }
        }
        /// <summary>
        /// With EmitDefaultValue = false, a false value is not written out and reads back as false.
        /// </summary>
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public Boolean EnableLogging
        {
            get { return (_enableLogging); }
            set
            {
                _enableLogging = value;
                OnPropertyChanged("EnableLogging");
            }
        }
        [DataMember(EmitDefaultValue = false, IsRequired = false)]
        public Boolean UseOData
        {
            get { return (_useOData); }
            set
            {
                _useOData = value;
                OnPropertyChanged("UseOData");
            }
        }

        /// <summary>
        /// Kept only in memory: IgnoreDataMember keeps these out of the serialized form, and
        /// GetESConfig reads Username and Password instead.
        /// </summary>
        [IgnoreDataMember]
        public String SessionUsername { get; set; }
        [IgnoreDataMember]
        public String SessionPassword { get; set; }


        #endregion
        /// <summary>
        /// Runs only on direct construction; data-contract deserialization does not call it, so
        /// this guard does not apply to loaded instances.
        /// </summary>
        public TM1Connection() : base()
        {

            // The base constructor runs first; a null ViewDataDefns is replaced with an empty list
            // so callers can add to it without a null check, while a list the base already made is
            // kept.
            if (this.ViewDataDefns == null)
            {
                this.ViewDataDefns = new List<CompareViewDataDefn>();
            }

        }

        /// <summary>
        /// The serializer calls this after all members of this object are read, so
        /// TM1ConnectionMethod already holds its loaded value here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {

            // Finds the enum member for the loaded value by its name, so that member's attributes
            // can be read.
            string name = Enum.GetName(typeof(TM1ConnectionType), TM1ConnectionMethod);
            System.Reflection.MemberInfo memberInfo = typeof(TM1ConnectionType).GetMember(name).FirstOrDefault();
            if (memberInfo != null)
            {
                // Only members marked Obsolete are remapped; any other value stays as loaded.
                if (memberInfo.CustomAttributes.Any(x => x.AttributeType == typeof(ObsoleteAttribute)))
                {
                    // Reads the EnumMember attribute on the obsolete member; if there is none, the
                    // method is left unchanged.
                    System.Reflection.CustomAttributeData obsoleteAttr = memberInfo.CustomAttributes.FirstOrDefault(x => x.AttributeType == typeof(System.Runtime.Serialization.EnumMemberAttribute));
                    if (obsoleteAttr != null)
                    {

                        // The EnumMember Value text must be the name of a TM1ConnectionType
                        // member, because Enum.Parse turns it back into the enum. An obsolete
                        // member whose Value names a current member is replaced by that current
                        // member.
                        System.Reflection.CustomAttributeNamedArgument arg = obsoleteAttr.NamedArguments.FirstOrDefault(x => x.MemberName == "Value");
                        Object val = arg.TypedValue.Value;
                        // Assigning through the property also raises OnPropertyChanged for the
                        // replaced method.
                        TM1ConnectionMethod = (TM1ConnectionType)Enum.Parse(typeof(TM1ConnectionType), val.ToString());

                    }
                }
            }

        }

    }
}
