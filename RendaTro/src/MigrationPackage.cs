using System.Xml;

namespace RendaTro
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.IO;
    using System.Linq;

    [DataContract(Namespace = "")]
    [KnownType(typeof(CompareViewDataDefn))]
    public class MigrationPackage
    {
        #region Constructors

        public MigrationPackage(string directory, string name, bool appendDateTime)
        {
            this.Directory = directory;
            this.Name = name;
            this.AppendDateTime = appendDateTime;
        }

        #endregion
        /// <summary>
        /// Directory where migration package is located
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Directory { get; set; }

        /// <summary>
        /// Migration package name
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Append the datetime when the migration package is taken
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool AppendDateTime { get; set; }


        /// <summary>
        /// These compare defns are saved off to disk in the subdirectories under the root
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public List<CompareDefn> CompareDefns = new List<CompareDefn>();


        /// <summary>
        /// Removes the specified migration package from the migration packages file and deletes its file
        /// </summary>
        /// <param name="migrationPackageName"></param>
        public static void Delete(String migrationPackageName)
        {
            string migrationPackagesFilePath = Connections.GetMigrationPackagesXMLFilePath();

            // When there is no packages file, nothing is deleted and no error is raised.
            if (!File.Exists(migrationPackagesFilePath))
            {
                return;
            }
            string fullPath = "";
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(migrationPackagesFilePath);
            if (doc.DocumentElement != null)
            {
                XmlNode migrationPackageNode = null;
                foreach (XmlNode node in doc.DocumentElement.SelectNodes("*"))
                {
                    XmlAttribute nameAtt = (XmlAttribute)node.Attributes.GetNamedItem("MigrationPackageName");
                    // The name match is exact and case-sensitive, while the window's tree check
                    // ignores case. Only the first matching entry is removed.
                    if (nameAtt != null && nameAtt.Value == migrationPackageName)
                    {
                        migrationPackageNode = node;
                        break;
                    }
                }
                if (migrationPackageNode != null)
                {
                    XmlAttribute att;
                    att = (XmlAttribute)migrationPackageNode.Attributes.GetNamedItem("MigrationPackageFullPath");
                    if (att != null)
                    {
                        fullPath = att.Value;
                    }
                    // remove the reference to the package
                    doc.DocumentElement.RemoveChild(migrationPackageNode);

                    // save the updated doc
                    doc.Save(migrationPackagesFilePath);
                }
            }

            // delete the actual package file
            if (!string.IsNullOrEmpty(fullPath) && File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }

        }
    }
}
