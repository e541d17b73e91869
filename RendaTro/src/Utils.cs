using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ESObjects;
using Newtonsoft.Json;
using RenneNia;
using RendaTro.Properties;
using TM1APINet;

namespace RendaTro
{
    /// <summary>
    /// Helpers shared by compare, migrate and snapshot: messages, the text form of objects, member
    /// lists and view definitions.
    /// </summary>
    public static class Utils
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// The 32-bit Program Files folder, where the file comparison utilities install.
        /// </summary>
        public static string ProgramFilesx86
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86); }
        }

        /// <summary>
        /// The lite version's expiry check. The program carries no licence, key or expiry date, so
        /// the lite version counts as expired and the features behind this check stay closed.
        /// </summary>
        public static bool IsTrialExpired()
        {
            return true;
        }

        /// <summary>
        /// The exception's message followed by those of its inner exceptions, one per line and
        /// each only once. A server error thrown as an ESError gives its own text.
        /// </summary>
        public static string GetExceptionMessage(Exception ex)
        {
            var messages = new List<string>();
            for (; ex != null; ex = ex.InnerException)
            {
                string message = TM1APINetManager.GetUnwrappedMessageText(ex);
                if (!string.IsNullOrEmpty(message) && !messages.Contains(message))
                {
                    messages.Add(message);
                }
            }
            return string.Join(Environment.NewLine, messages);
        }

        /// <summary>
        /// The object as indented text, the form compared and shown side by side. Only data
        /// members are written, and members at their default value are left out; null gives an
        /// empty string.
        /// </summary>
        public static string ESObjectToString(object esObject, OutputFormat outputFormat)
        {
            if (esObject == null)
            {
                return string.Empty;
            }
            if (outputFormat == OutputFormat.Xml)
            {
                return MiscUtils.SerializeToString(esObject);
            }
            return JsonConvert.SerializeObject(esObject, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        /// <summary>
        /// Removes what a read of a view carries besides its cells and row members (the row
        /// template, the sandbox, and the lineage and attributes of the row members), so two reads
        /// of the same data give the same text.
        /// </summary>
        public static void CleanESView(ESView view)
        {
            if (view == null)
            {
                return;
            }
            view.RowTemplate = null;
            view.SandboxName = null;
            if (view.RowSet != null && view.RowSet.Rows != null)
            {
                foreach (ESRow row in view.RowSet.Rows.Where(x => x.RowDimensions != null))
                {
                    foreach (ESRowDimension rowDimension in row.RowDimensions)
                    {
                        rowDimension.Hierarchy = null;
                        rowDimension.Attributes = null;
                    }
                }
            }
        }

        /// <summary>
        /// Readies a view definition to be run on tm1Server. drillToDetail widens the rows and
        /// columns to the leaf members under them, as data written to another server must be.
        /// When the rows and columns hold more members than Options allow, the user is asked
        /// whether to go on until they tick "Do not show again" (the two flags keep the answer;
        /// null means not asked yet), and a refusal throws.
        /// </summary>
        public static void PrepareViewDefn(CompareTM1ViewDefn viewDefn, string name, TM1Server tm1Server, bool drillToDetail, ref bool? suppressLargeViewMessages, ref bool? processLargeView)
        {
            viewDefn.DrillToDetail = drillToDetail;
            PrepareDimensionDefns(viewDefn, drillToDetail);

            int memberLimit = Settings.Default.MaxMembersToProcess;
            if (memberLimit <= 0 || tm1Server == null || tm1Server.TM1APINetManager == null || !tm1Server.TM1APINetManager.IsConnected())
            {
                return;
            }
            int memberCount = GetAxisDimensions(viewDefn).Sum(x => tm1Server.GetTM1MemberCount(x.Name, string.IsNullOrEmpty(x.HierarchyName) ? x.Name : x.HierarchyName));
            if (memberCount <= memberLimit)
            {
                return;
            }
            string message = "View [" + name + "] has " + memberCount + " members, more than the limit set in Options of " + memberLimit + " members.";
            if (suppressLargeViewMessages != true)
            {
                // The callers run on workers; the window belongs to the UI thread. "Do not show
                // again" keeps the answer for the later large views of the run.
                WarningWindow warningWindow = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    warningWindow = new WarningWindow("Large View", message + Environment.NewLine + "Process it anyway?");
                    warningWindow.ShowDialog();
                });
                processLargeView = !warningWindow.Cancel;
                suppressLargeViewMessages = warningWindow.DoNotShowAgain;
            }
            if (processLargeView != true)
            {
                throw new Exception(message);
            }
        }

        /// <summary>
        /// With drillToDetail, each row and column selection (MDX, subset, library or member
        /// list) becomes MDX for the leaf members under it. Titles keep their selection.
        /// </summary>
        public static void PrepareDimensionDefns(CompareTM1ViewDefn viewDefn, bool drillToDetail)
        {
            if (!drillToDetail)
            {
                return;
            }
            foreach (ESDimensionDefn dimension in GetAxisDimensions(viewDefn))
            {
                string hierarchy = "[" + dimension.Name.Replace("]", "]]") + "].[" + (string.IsNullOrEmpty(dimension.HierarchyName) ? dimension.Name : dimension.HierarchyName).Replace("]", "]]") + "]";
                string set = dimension.MDX;
                if (string.IsNullOrEmpty(set) && !string.IsNullOrEmpty(dimension.Subset))
                {
                    set = "TM1SubsetToSet(" + hierarchy + ", \"" + dimension.Subset.Replace("\"", "\"\"") + "\")";
                }
                else if (string.IsNullOrEmpty(set) && !string.IsNullOrEmpty(dimension.Library))
                {
                    set = dimension.LibraryToMDX();
                }
                else if (string.IsNullOrEmpty(set) && dimension.Members != null && dimension.Members.Count > 0)
                {
                    set = "{" + string.Join(", ", dimension.Members.Select(x => hierarchy + ".[" + x.Replace("]", "]]") + "]")) + "}";
                }
                if (!string.IsNullOrEmpty(set))
                {
                    dimension.MDX = "{TM1FilterByLevel({TM1DrillDownMember(" + set + ", ALL, RECURSIVE)}, 0)}";
                    dimension.Subset = null;
                    dimension.Library = null;
                    dimension.Members = new ESDimensionMemberList();
                }
            }
        }

        /// <summary>
        /// The members by ID, children included.
        /// </summary>
        public static Hashtable LoadMemberLookup(List<ESMember> members)
        {
            var subset = new ESSubset { Members = members };
            subset.LoadLookupTable();
            return subset.MemberLookup;
        }

        /// <summary>
        /// Adds to attributes the value of the named attribute of each member, children included.
        /// </summary>
        public static void GetMemberAttributeRecursive(List<ESMember> members, List<CompareTM1Attribute> attributes, string attributeName)
        {
            if (members == null)
            {
                return;
            }
            foreach (ESMember member in members)
            {
                if (member.Attributes != null)
                {
                    foreach (ESAttribute attribute in member.Attributes.Where(x => x.Name == attributeName))
                    {
                        attributes.Add(new CompareTM1Attribute { MemberID = member.ID, AttributeName = attribute.Name, AttributeType = attribute.DataType.ToString(), AttributeValue = attribute.Value });
                    }
                }
                GetMemberAttributeRecursive(member.Children, attributes, attributeName);
            }
        }

        /// <summary>
        /// Adds to target, as one flat list, each member (children included) that carries any of
        /// the named attributes, with only those attributes.
        /// </summary>
        public static void GetMembersWithAttributes(List<ESMember> members, List<ESMember> target, List<string> attributeNames)
        {
            if (members == null)
            {
                return;
            }
            foreach (ESMember member in members)
            {
                List<ESAttribute> attributes = member.Attributes == null ? null : member.Attributes.Where(x => attributeNames.Contains(x.Name)).ToList();
                if (attributes != null && attributes.Count > 0)
                {
                    target.Add(new ESMember { ID = member.ID, Name = member.Name, Type = member.Type, Weight = member.Weight, Index = member.Index, Attributes = attributes });
                }
                GetMembersWithAttributes(member.Children, target, attributeNames);
            }
        }

        /// <summary>
        /// Adds to target copies of the members as a compare shows them: without attributes,
        /// lineage or empty child lists, each level sorted by name in sortDirection.
        /// </summary>
        public static void GetMembersWithoutAttributes(List<ESMember> members, List<ESMember> target, ESSubsetSortDirection sortDirection)
        {
            if (members == null)
            {
                return;
            }
            List<ESMember> copies = members.Clone();
            StripMembersRecursive(copies, sortDirection);
            target.AddRange(copies);
        }

        /// <summary>
        /// The view definition as a compare shows it, leaving the stored definition as it is.
        /// </summary>
        public static CompareTM1ViewDefn GetCleanTM1ViewDefn(CompareTM1ViewDefn viewDefn, bool privateView)
        {
            return TM1Server.ConvertToCompareTM1ViewDefn(viewDefn, true, privateView);
        }

        /// <summary>
        /// A random non-negative number for the names of temporary objects.
        /// </summary>
        public static int RandomNumber()
        {
            lock (_random)
            {
                return _random.Next();
            }
        }

        private static void StripMembersRecursive(List<ESMember> members, ESSubsetSortDirection sortDirection)
        {
            foreach (ESMember member in members)
            {
                member.Attributes = null;
                member.Hierarchy = null;
                member.Parent = null;
                member.DimensionChildren = null;
                member.DimensionParents = null;
                if (member.Children != null && member.Children.Count == 0)
                {
                    member.Children = null;
                }
                if (member.Children != null)
                {
                    StripMembersRecursive(member.Children, sortDirection);
                }
            }
            if (sortDirection != ESSubsetSortDirection.None)
            {
                members.Sort((x, y) => sortDirection == ESSubsetSortDirection.DESC ? string.Compare(y.Name, x.Name) : string.Compare(x.Name, y.Name));
            }
        }

        /// <summary>
        /// The row and column dimensions of a view; an MDX view has none.
        /// </summary>
        private static IEnumerable<ESDimensionDefn> GetAxisDimensions(ESViewDefn viewDefn)
        {
            IEnumerable<ESDimensionDefn> rows = viewDefn.RowDims ?? new List<ESRowDefn>();
            IEnumerable<ESDimensionDefn> columns = viewDefn.ColumnDims ?? new List<ESColumnDefn>();
            return rows.Concat(columns);
        }
    }
}
