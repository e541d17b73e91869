/*
 * Describes TurboIntegrator processes, chores and Applications entries as serializable data
 * classes; the only behaviour is choosing a process's method name. A process holds its parameters,
 * code sections and a data source whose columns list the record variables. A chore holds ordered
 * steps, each naming a process and its parameter values. An application entry nests child entries
 * to form a tree. Every property is a data member with EmitDefaultValue off, so null, zero, false
 * and each enum's first value are left out of the written XML or JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A TurboIntegrator process: its code sections, parameters and data source. A published
    /// process is offered under its MethodName.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESProcessDefn : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// DataContractSerializer runs no constructors or initializers, so a process read without a
        /// Parameters element gets null here rather than an empty list. An empty list is not null,
        /// so it is still written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<ESProcessParameter> Parameters { get; set; } = new List<ESProcessParameter>();
        [DataMember(EmitDefaultValue = false)]
        public string Prolog { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MetaData { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Data { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Epilog { get; set; }
        /// <summary>
        /// False is the default and is not written, so a missing element reads back as false; the
        /// same holds for the other bool members.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool RunAsAdmin { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool HasSecurityAccess { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESProcessDatasource Datasource { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESProcessWizardData WizardData { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Background { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Save { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string SuccessNotify { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string WebMethod { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MethodName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsPublished { get; set; }
        /// <summary>
        /// Why a published process cannot be used; empty when it can.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Error { get; set; }

        /// <summary>
        /// MethodName, or Name when there is none.
        /// </summary>
        public string GetMethodName()
        {
            // With MethodName null or "" and Name "LoadSales" this returns "LoadSales". Because
            // the test is IsNullOrEmpty, a MethodName of only spaces is returned as it stands.
            return string.IsNullOrEmpty(MethodName) ? Name : MethodName;
        }
    }

    /// <summary>
    /// Adds no members; it is written under its own contract name with the members of
    /// ESProcessDefn.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1ProcessDefn : ESProcessDefn
    {
    }

    /// <summary>
    /// One named input of a process, with its default value and type.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESProcessParameter
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// Typed as object, so it can hold a number or a string; a null default is left out of the
        /// output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public object Default { get; set; }
        /// <summary>
        /// ESPPT_ANY is the enum's 0 value, so a parameter of that type writes no Type and reads
        /// back as ESPPT_ANY.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ESProcessParameterType Type { get; set; }
    }

    /// <summary>
    /// Where a process reads its records from, and the variables each record fills.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESProcessDatasource
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// ESProcessDatasourceCubeView is the enum's 0 value, so a cube view source writes no Type,
        /// while ODBC is written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ESProcessDatasourceType Type { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Cube { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string View { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Query { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Password { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Unicode { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Delimiter { get; set; }
        /// <summary>
        /// Zero header records is not written and reads back as 0.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int HeaderRecords { get; set; }
        /// <summary>
        /// As with Parameters, this is null after reading text that has no Columns element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<ESProcessColumn> Columns { get; set; } = new List<ESProcessColumn>();
    }

    /// <summary>
    /// A record variable of the data source, with its type, column type, length and two positions.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESProcessColumn
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESProcessVarType Type { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public ESProcessColType ColType { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Length { get; set; }
        /// <summary>
        /// A Position or VarPosition of 0 is left out of the output, so 0 and a missing value
        /// cannot be told apart.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Position { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int VarPosition { get; set; }
    }

    /// <summary>
    /// Settings the process editor keeps with a process, as name and value pairs.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESProcessWizardData
    {
        /// <summary>
        /// Each pair is a SerializableTuple, whose null Item1 or Item2 is left out of that pair.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<SerializableTuple> AdditionalValues { get; set; } = new List<SerializableTuple>();
    }

    /// <summary>
    /// A chore: the processes it runs in order, and its schedule. StartTime is an ISO 8601 time
    /// and Frequency an ISO 8601 duration such as P1DT02H00M00S.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESChoreDefn : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool Active { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string StartTime { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Frequency { get; set; }
        /// <summary>
        /// Days, Hours, Minutes and Seconds are kept as separate numbers beside Frequency; nothing
        /// here keeps them in step with it.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Days { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Hours { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Minutes { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public int Seconds { get; set; }
        /// <summary>
        /// List order is the order the steps run in; after reading text with no Processes element
        /// this is null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<ESChoreProcess> Processes { get; set; } = new List<ESChoreProcess>();
    }

    /// <summary>
    /// Adds no members; it is written under its own contract name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1ChoreDefn : ESChoreDefn
    {
    }

    /// <summary>
    /// One step of a chore.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESChoreProcess
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESChoreProcessParam> Parameters { get; set; } = new List<ESChoreProcessParam>();
    }

    /// <summary>
    /// A parameter value of a chore step; Order is its 1-based position.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESChoreProcessParam
    {
        /// <summary>
        /// Order 0, the int default, is not written, so a parameter read without Order has 0, which
        /// is not a 1-based position.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Order { get; set; }
        /// <summary>
        /// String is the enum's 0 value, so a string parameter writes no Type and reads back as
        /// String.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ChoreParamType Type { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Value { get; set; }
    }

    /// <summary>
    /// An entry in the Applications tree. ID is the stored name with its extension, Name the
    /// name without it, and TM1Path the folder path; ApplicationType is the name of
    /// ApplicationTypeEnum.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESApplication : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string ID { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string TM1Path { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string URL { get; set; }
        /// <summary>
        /// Nothing in this class keeps ApplicationType in step with ApplicationTypeEnum; each is
        /// set and written on its own.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string ApplicationType { get; set; }
        /// <summary>
        /// unknown is the enum's 0 value and is left out of the output.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ESApplicationType ApplicationTypeEnum { get; set; }
        /// <summary>
        /// Has no initializer, so it is null for an entry without children and is then not written.
        /// Code walking the tree must check for null at each level.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<ESApplication> Children { get; set; }
    }

    /// <summary>
    /// An application entry with its details; Data holds a document's content.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESApplicationDefn : ESApplication
    {
        [DataMember(EmitDefaultValue = false)]
        public string Reference { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string SystemName { get; set; }
        /// <summary>
        /// Being an int, it holds at most 2,147,483,647 bytes; 0 is not written.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int FileSize { get; set; }
        /// <summary>
        /// Created and Modified are kept as text; this class does not parse them.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Created { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Modified { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Data { get; set; }
    }

    /// <summary>
    /// Adds no members to ESApplicationDefn; it is written under its own contract name.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1ApplicationDefn : ESApplicationDefn
    {
    }
}
