using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ESObjects
{
    /// <summary>
    /// A cube view: either MDX, or the dimensions on columns, rows and titles. CubeDimensions
    /// lists every dimension of the cube in cube order. A published view is offered under its
    /// MethodName.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(TM1ColumnDefn))]
    [KnownType(typeof(TM1RowDefn))]
    [KnownType(typeof(TM1TitleDefn))]
    public class ESViewDefn : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string CubeName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string ViewName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MDX { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public List<ESColumnDefn> ColumnDims { get; set; } = new List<ESColumnDefn>();
        [DataMember(EmitDefaultValue = false)]
        public List<ESRowDefn> RowDims { get; set; } = new List<ESRowDefn>();
        [DataMember(EmitDefaultValue = false)]
        public List<ESTitleDefn> TitleDims { get; set; } = new List<ESTitleDefn>();
        [DataMember(EmitDefaultValue = false)]
        public List<ESDimensionDefn> CubeDimensions { get; set; } = new List<ESDimensionDefn>();
        [DataMember(EmitDefaultValue = false)]
        public bool SuppressZerosOnColumns { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool SuppressZerosOnRows { get; set; }
        /// <summary>
        /// Columns come back as one flat list of cells, with attribute columns named per member.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IsFlattened { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool EnableAutoNumbering { get; set; }
        /// <summary>
        /// Most rows to return; 0 means no limit.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int RowLimit { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string SandboxName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool UseLabels { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string MethodName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsPublished { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public bool IsConnectExtract { get; set; }
        /// <summary>
        /// Why a published view cannot be used; empty when it can.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Error { get; set; }

        /// <summary>
        /// MethodName, or ViewName when there is none.
        /// </summary>
        public string GetMethodName()
        {
            return string.IsNullOrEmpty(MethodName) ? ViewName : MethodName;
        }

        /// <summary>
        /// The column dimension of that name, ignoring case, or null when the dimension is not on
        /// the columns.
        /// </summary>
        public ESColumnDefn GetColumnDimensionByName(string dimName)
        {
            if (ColumnDims == null)
                return null;
            return ColumnDims.Find(x => string.Equals(x.Name, dimName, StringComparison.OrdinalIgnoreCase));
        }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1ViewDefn : ESViewDefn
    {
    }

    /// <summary>
    /// A cube, described as its default view over all its dimensions.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1CubeDefn : TM1ViewDefn
    {
    }

    /// <summary>
    /// The rules of a cube.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESRuleDefn : ESBase
    {
        [DataMember(EmitDefaultValue = false)]
        public string CubeName { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Rule { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "")]
    public class TM1RuleDefn : ESRuleDefn
    {
    }
}
