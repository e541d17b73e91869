/*
 * Connects to one TM1 server through a manager object and acts as both reader and writer in
 * compare, snapshot and migrate runs. GetCompareDefn turns a tree item into a compare definition
 * by calling the GetTM1Defn readers. Those readers fetch ES objects from the manager and pass them
 * through the ConvertToCompare methods. MigrateCompareDefn goes the other way: it dispatches on
 * the definition's type name to Copy, Create, Replace and Delete methods, which convert back with
 * the ConvertToES methods and call the manager. Readers that check the manager return null or an
 * empty result when it is missing or disconnected, so Connect is expected to run first. Tree items
 * carry shared state: their SourceServer and DestinationServer fields, read by
 * ObjectExistsOnServer and set by UpdateStatus under one lock, decide create versus replace, and
 * their content and dependency fields carry member and attribute data from the read pass into the
 * migrate pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Forms;
using ESObjects;
using RenneNia;
using ProcessStartInfo = RenneNia.ProcessStartInfo;
using RendaTro.UtilityClasses;
using RendaTro.Properties;

namespace RendaTro
{
    public partial class TM1Server : Server
    {
        #region Private Variables

        /// <summary>
        /// Serializes ObjectExistsOnServer and UpdateStatus, which read and write the SourceServer
        /// and DestinationServer fields of tree items shared by the source and destination servers.
        /// </summary>
        private readonly Object _locker = new Object();
        private readonly Object _locker1 = new Object(); 

        #endregion

        #region Private fields

        /// <summary>
        /// Connection settings given to the constructor. Every login path reads its method, URIs
        /// and credentials from here, and the prompted paths write session credentials back into
        /// it.
        /// </summary>
        private TM1Connection _connection;
        /// <summary>
        /// Cube list filled lazily by the Cubes property on the first read while connected and kept
        /// from then on. CopyCubeDefn uses it to decide whether a cube already exists.
        /// </summary>
        private ESCubeList _cubes;
        /// <summary>
        /// Manager for all server calls. Each connect routine and GetCAMNamespaces replaces it with
        /// a newly created instance, so a reference taken before a reconnect points at the previous
        /// manager.
        /// </summary>
        private TM1APINetManagerEx _tm1ApiNetManager;

        #endregion

        #region Public properties (TM1 server specific)

        public TM1APINetManagerEx TM1APINetManager { get { return _tm1ApiNetManager; } }

        /// <summary>
        /// Returns null while there is no connected manager. The first successful load includes the
        /// views and dimensions of each cube and uses IncludeControlObjects as it stood at that
        /// moment.
        /// </summary>
        public ESCubeList Cubes
        {
            get
            {
                // The load runs only once. After _cubes is set, later reads return the same list
                // even after a disconnect, a reconnect or a change to IncludeControlObjects.
                if (_cubes == null && _tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
                {
                    var filters = new QueryFilters
                        {
                            IncludeControlObjects = this.IncludeControlObjects,
                            IncludeViews = true,
                            IncludeDimensions = true
                        };

                    _cubes = _tm1ApiNetManager.TM1ServerCubes(filters);
                }
                return _cubes;
            }
        }

        /// <summary>
        /// Gets the major version for the connected server
        /// </summary>
        public int MajorVersion
        {
            // -1 means no manager has been created yet. After that it reports the manager's API
            // major version whether or not a login succeeded, since IsConnected is not checked
            // here.
            get { return ( _tm1ApiNetManager == null ? -1 : _tm1ApiNetManager.API_Major_Version ); }
        }

        /// <summary>
        /// Gets the minor version for the connected server
        /// </summary>
        public int MinorVersion
        {
            get { return ( _tm1ApiNetManager == null ? -1 : _tm1ApiNetManager.API_Minor_Version ); }
        }

        /// <summary>
        /// Passed into the query filters for cube, dimension, process and chore listings, and into
        /// the process list that CreateChoreDefn and ReplaceChoreDefn check chores against.
        /// </summary>
        public bool IncludeControlObjects { get; set; }
        /// <summary>
        /// When false, DimensionPrivateSubsets returns null without calling the server.
        /// </summary>
        public bool IncludePrivateObjects { get; set; }

        public override Connection Connection
        {
            get { return _connection; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Keeps a typed reference to the connection alongside the one passed to the base
        /// constructor, so the TM1-specific settings can be read without a cast.
        /// </summary>
        public TM1Server(TM1Connection connection) : base(connection)
        {
            this._connection = connection;
        }

        #endregion

        #region Public methods for compare/migrate (TM1 server specific)

        /// <summary>
        /// Connect via the TM1 ODATA API
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // Always asks for a reinitialized manager. The private overload also requires the
            // signed-in user to be an administrator.
            return Connect(true);
        }

        /// <summary>
        /// Connect via the TM1 ODATA API
        /// </summary>
        /// <returns></returns>
        private bool Connect(bool reInitialize)
        {
            var connected = false;

            //Create instance of ConnectionInstance if the connection property values are set
            if (_connection == null)
            {
                // Without connection settings the user is told through a WPF message box, and
                // false is returned before any manager is created or any login is tried.
                System.Windows.MessageBox.Show("Please select a connection", "Connection");
                return connected;
            }
            else if (_connection != null)
            {
                // Builds a new manager and logs in with the routine chosen by the connection's
                // authentication method.
                connected = ConnectTM1(reInitialize);
            }

            //Check if user is admin
            var user = _tm1ApiNetManager.ActiveUser();
            // A null user skips the admin check. A known user who is not an admin turns even a
            // successful login into an exception, for example "User [analyst] on [S1] must be part
            // of the ADMIN group". Either name part is replaced by generic text when it is empty.
            if (user != null && !user.IsAdmin)
            {
                var msg = "";
                if (!string.IsNullOrEmpty(user.Name))
                {
                    msg = "User [" + user.Name + "]";
                }
                else
                {
                    msg = "Current user";
                }
                if (!string.IsNullOrEmpty(this.Name))
                {
                    msg += " on [" + this.Name + "]";
                }
                msg += " must be part of the ADMIN group";
                throw new Exception(msg);
            }

            return connected;
        }

        /// <summary>
        /// Disconnect from TM1 Serverwith all cleanup
        /// </summary>
        public override void Disconnect()
        {
            // Errors from the manager's Disconnect are swallowed so cleanup never throws. A null
            // manager is skipped.
            try
            {
                if (_tm1ApiNetManager != null)
                {
                    _tm1ApiNetManager.Disconnect();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Migrates a compare definition
        /// </summary>
        /// <param name="compareDefn"></param>
        public override void MigrateCompareDefn(CompareDefn compareDefn, ref Error errorInfo, ref string warningInfo)
        {
            // Actions None and Ignore leave the server untouched. Any exception below is logged
            // and added to errorInfo, so callers learn of failures through errorInfo rather than
            // by a throw.
            try
            {
                //Migrate the component
                if (compareDefn.MigrateAction != MigrateActionType.None && compareDefn.MigrateAction != MigrateActionType.Ignore)
                {
                    // View data definitions take their own path. The compared cell results are
                    // written into the view instead of an object definition being migrated, and
                    // the content cache is not touched for them.
                    if (compareDefn is CompareViewDataDefn)
                    {
                        var compareViewDataDefn = compareDefn as CompareViewDataDefn;
                        var esView = new ESPublishedView();
                        // The cell values and the converted view definition travel together in one
                        // published view object.
                        esView.Results = compareViewDataDefn.Results;
                        esView.ViewDefn = TM1Server.ConvertToESViewDefn(compareViewDataDefn.ViewDefn);

                        try
                        {
                            var writeErrors = new ErrorList();
                            // Cell-level problems come back in writeErrors rather than as an
                            // exception, so some values can be written while others fail.
                            _tm1ApiNetManager.TM1ViewWrite(esView, ref writeErrors);
                            // Up to five write errors are copied one by one. More than five
                            // produce one summary entry with the total plus the first five, so 12
                            // failures give 1 + 5 = 6 entries on errorInfo.
                            if (writeErrors.List != null && writeErrors.List.Count <= 5)
                            {
                                foreach (Error err in writeErrors.List)
                                {
                                    errorInfo.ErrorList.Add(err);
                                }
                            }
                            else if (writeErrors.List != null)
                            {
                                errorInfo.ErrorList.Add(new Error("", "View Data write errors. " + writeErrors.List.Count.ToString() + " values could not be written from " + compareViewDataDefn.Name + ". First five errors are shown below."));
                                for (int i = 0; i < 5; i++)
                                {
                                    errorInfo.ErrorList.Add(writeErrors.List[i]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A thrown write failure becomes one error that names the definition
                            // and carries the exception, so the rest of the migration run can go
                            // on.
                            errorInfo.ErrorList.Add(new Error("", "View Data write error. Could not write " + compareViewDataDefn.Name + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(ex), ex));
                        }
                    }
                    else
                    {
                        // Dispatch uses the runtime class name of ObjectDefn as a string, and
                        // there is no default case, so a type name not listed here does nothing.
                        // After any branch the definition's cache entry for this server is
                        // removed, keyed by the ObjectDefn hash, so the next read goes back to the
                        // server.
                        switch (compareDefn.ObjectDefn.GetType().Name)
                        {
                            #region Application
                            case "CompareTM1ApplicationDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CopyApplicationDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteApplicationDefn(compareDefn.ObjectDefn as CompareTM1ApplicationDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Attribute
                            case "CompareTM1AttributeDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                        CreateAttributeDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.CopyValues:
                                    case MigrateActionType.OverwriteValues:
                                        // Attribute values are written through the member
                                        // collection that GetCompareDefn attached to this
                                        // attribute's Reference as DependencyCompareDefn. When
                                        // that link is missing, or holds something other than a
                                        // CompareTM1MemberDefns, nothing is written and no error
                                        // is reported.
                                        if (compareDefn.TreeItem is null || compareDefn.TreeItem.Reference.DependencyCompareDefn is null || compareDefn.TreeItem.Reference.DependencyCompareDefn.ObjectDefn is null || !(compareDefn.TreeItem.Reference.DependencyCompareDefn.ObjectDefn.GetType() == typeof(CompareTM1MemberDefns)))
                                        {
                                            break;
                                        }

                                        // The member collection, not the attribute, is handed on,
                                        // because the values to write live on its members.
                                        WriteAttributeValues(compareDefn.TreeItem.Reference.DependencyCompareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteAttributeDefn(compareDefn.ObjectDefn as CompareTM1AttributeDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Attributes
                            // The attribute collection is created whatever the migrate action is,
                            // since this branch does not read MigrateAction.
                            case "CompareTM1AttributeDefns":
                                CreateAttributeDefns(compareDefn, ref errorInfo);
                                break;
                            #endregion
                            #region Chore
                            case "CompareTM1ChoreDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CopyChoreDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteChoreDefn(compareDefn.ObjectDefn as CompareTM1ChoreDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Cube
                            case "CompareTM1CubeDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CopyCubeDefn(compareDefn, ref errorInfo, ref warningInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteCubeDefn(compareDefn.ObjectDefn as CompareTM1CubeDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Dimension
                            case "CompareTM1DimensionDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CreateDimensionDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteDimensionDefn(compareDefn.ObjectDefn as CompareTM1DimensionDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Hierarchy
                            case "CompareTM1HierarchyDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CreateHierarchyDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteHierarchyDefn(compareDefn.ObjectDefn as CompareTM1HierarchyDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Member
                            case "CompareTM1MemberDefns":
                                // Clears a static field on CompareTM1MemberDefn before each member
                                // copy or delete, so its value is reset per hierarchy.
                                CompareTM1MemberDefn.PreviousMemberID = string.Empty;
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        // Copy and Overwrite take the same path, since
                                        // CopyMemberDefns patches the whole hierarchy either way.
                                        CopyMemberDefns(compareDefn, compareDefn.MigrateAction, ref errorInfo, ref warningInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteMemberDefns(compareDefn.ObjectDefn as CompareTM1MemberDefns, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Process
                            case "CompareTM1ProcessDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        // Processes report only through warningInfo on copy.
                                        // Create and patch failures arrive as exceptions and are
                                        // caught at the end of this method.
                                        CopyProcessDefn(compareDefn, ref warningInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteProcessDefn(compareDefn.ObjectDefn as CompareTM1ProcessDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Rule
                            case "CompareTM1RuleDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CopyRuleDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteRuleDefn(compareDefn.ObjectDefn as CompareTM1RuleDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region Subset
                            case "CompareTM1SubsetDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CopySubsetDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteSubsetDefn(compareDefn.ObjectDefn as CompareTM1SubsetDefn, ref errorInfo);
                                        break;
                                }
                                break;
                            #endregion
                            #region View
                            case "CompareTM1ViewDefn":
                                switch (compareDefn.MigrateAction)
                                {
                                    case MigrateActionType.Copy:
                                    case MigrateActionType.Overwrite:
                                        CopyViewDefn(compareDefn, ref errorInfo);
                                        break;
                                    case MigrateActionType.Delete:
                                        DeleteViewDefn(compareDefn.ObjectDefn as CompareTM1ViewDefn, ref errorInfo);
                                        break;
                                }
                                break;
                                #endregion
                        }

                        //Remove cache object after migrate
                        ContentCache.Remove(this.Name, compareDefn.ObjectDefn.GetHashCode());
                    }
                }
            }
            catch (Exception ex)
            {
                // The log gets the raw exception, while errorInfo gets a message built from the
                // object definition plus the flattened exception text.
                Log.WriteToErrorLog(ex, null, EventLogEntryType.Error);
                errorInfo.ErrorList.Add(new Error("", CompareDefn.GetDescriptiveErrorMessage(compareDefn.ObjectDefn, Utils.GetExceptionMessage(ex)), ex));
            }
        }
        /// <summary>
        /// Retrieve collection of applications from TM1 server using ODATA 
        /// </summary>
        /// <returns></returns>
        public List<ESApplication> Applications()
        {
            // Returns null, not an empty list, when there is no connected manager.
            List<ESApplication> applications = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                applications = _tm1ApiNetManager.TM1ApplicationEntries();
            }
            return applications;
        }

        /// <summary>
        /// Retrieve collection of dimensions from TM1 server via ODATA
        /// </summary>
        /// <returns></returns>
        public ESDimensionList Dimensions(List<string> nameFilters = null)
        {
            ESDimensionList dims = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                // A null nameFilters list is passed through as it is. The filters also carry this
                // server's IncludeControlObjects setting.
                var filters = new QueryFilters
                {
                    IncludeControlObjects = IncludeControlObjects,
                    NameFilters = nameFilters
                };
                dims = _tm1ApiNetManager.TM1ServerDimensions(filters, null);
            }
            return dims;
        }

        public ESSubsetList DimensionSubsets(string dimName, string hierarchyName)
        {
            // Calls the manager with no null or connection check, so it needs a connected server
            // and throws without a manager.
            return _tm1ApiNetManager.TM1DimensionSubsets(dimName, hierarchyName, true);
        }

        /// <summary>
        /// The user's private subsets of a hierarchy, typed PrivateSubset: those listed with them
        /// but not without. Null unless IncludePrivateObjects is set.
        /// </summary>
        public ESSubsetList DimensionPrivateSubsets(string dimName, string hierarchyName)
        {
            if (!IncludePrivateObjects)
            {
                return null;
            }
            // The listing without private subsets. Only its names are used, to strip public
            // subsets from the second listing.
            List<ESSubsetItem> subsets = DimensionSubsets(dimName, hierarchyName).Items;
            // Second listing of the same hierarchy with two more flags set. It is then narrowed by
            // name against the first.
            ESSubsetList privateSubsets = _tm1ApiNetManager.TM1DimensionSubsets(dimName, hierarchyName, true, false, null);
            // Name matching is exact and case-sensitive. For example, lists {A, B} and {A, B, P}
            // leave only P.
            privateSubsets.Items.RemoveAll(x => subsets.Exists(y => y.Name == x.Name));
            // Retyped items go to the PrivateSubset case of GetCompareDefn, which reads them with
            // the private flag set.
            privateSubsets.Items.ForEach(x => x.Type = ESObjectType.PrivateSubset);
            return privateSubsets;
        }

        public List<ESAttribute> DimensionAttributes(string dimName, string hierarchyName)
        {
            // No connection check. A missing manager throws.
            return _tm1ApiNetManager.TM1DimensionAttributes(dimName, hierarchyName);
        }

        /// <summary>
        /// Retrieve collection of processes from TM1 server via ODATA
        /// </summary>
        /// <returns></returns>
        public ESList Processes()
        {
            // Null, not empty, when there is no connected manager. IncludeControlObjects decides
            // whether control processes are listed.
            ESList processes = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                processes = _tm1ApiNetManager.TM1ServerProcesses(IncludeControlObjects);
            }
            return processes;
        }

        /// <summary>
        /// Retrieve collection of chores from TM1 server via ODATA
        /// </summary>
        /// <returns></returns>
        public ESList Chores()
        {
            // Same rules as Processes: null when not connected, and control chores depend on
            // IncludeControlObjects.
            ESList chores = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                chores = _tm1ApiNetManager.TM1ServerChores(IncludeControlObjects);
            }
            return chores;
        }
        #endregion

        #region Methods to get TM1 Objects (Application, Attribute, Chore, Cube, Dimension, Hierarchy, Member, Process, Rule, Subset, View)

        /// <summary>
        /// Gets the compare definition associated with this tree item
        /// </summary>
        /// <param name="treeItem"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override CompareDefn GetCompareDefn(TreeItem treeItem, Args args)
        {
            //Get the object
            var compareDefn = new CompareDefn();
            // The tree item is attached before any branch runs. The Attribute branch in compares
            // may replace the whole definition with one already stored on the tree item.
            compareDefn.TreeItem = treeItem;
            List<TreeItem> attrTreeItems = null;

            CompareTM1MemberDefns memberDefns = null;
            CompareTM1AttributeDefns compareTM1MemberAttrDefns = null;
            // True only for the exact SnapshotArgs type, not for subclasses, because the runtime
            // type is compared instead of using is.
            bool isSTExport = args.GetType() == typeof(SnapshotArgs);

            // Defaults to true. Only MigrationArgs can turn off the writing of
            // DependencyCompareDefn links below.
            var updateMemberAttrDependency = true;
            if (args is MigrationArgs)
            {
                updateMemberAttrDependency = (args as MigrationArgs).UpdateDependencyDefns;
            }

            // Each object kind has its own reader. Kinds with no case leave ObjectDefn unset, so
            // the result has no definition and no migrate action.
            switch (treeItem.Object)
            {
                case ObjectType.Application:
                case ObjectType.Folder:
                    compareDefn.ObjectDefn = GetTM1DefnApplication(treeItem, args);
                    break;
                case ObjectType.Attributes:
                    compareDefn.ObjectDefn = GetTM1DefnAttributes(treeItem.FirstParentOfType(ObjectType.Dimension).Name, treeItem.FirstParentOfType(ObjectType.Hierarchy).Name, args);
                    break;
                case ObjectType.Chore:
                    compareDefn.ObjectDefn = GetTM1DefnChore(treeItem.Name, args);
                    break;
                case ObjectType.Cube:
                    compareDefn.ObjectDefn = GetTM1DefnCube(treeItem.Name, args);
                    break;
                case ObjectType.Dimension:
                    compareDefn.ObjectDefn = GetTM1DefnDimension(treeItem.Name, args);
                    break;
                case ObjectType.Hierarchy:
                    compareDefn.ObjectDefn = GetTM1DefnHierarchy(treeItem.FirstParentOfType(ObjectType.Dimension).Name, treeItem.Name, args);
                    break;
                case ObjectType.Members:
                    // Throws before any member fetch when the hierarchy has more members than the
                    // configured limit.
                    CheckMemberLimit(treeItem, this);
                    TreeItem lastIncludedAttr = null;
                    //Find the attrs - if the tree isn't populated with the member attrs, an exception will be thrown
                    var isMigrateExport = args.GetType() == typeof(MigrationArgs);
                    isSTExport = args.GetType() == typeof(SnapshotArgs);
                    // Attribute definitions are loaded only for migrate and snapshot runs. In a
                    // compare, AttrDefns ends up null.
                    if (isMigrateExport || isSTExport)
                    {
                        //Get the attrs
                        compareTM1MemberAttrDefns = GetTM1DefnAttributes(treeItem.FirstParentOfType(ObjectType.Dimension).Name, treeItem.FirstParentOfType(ObjectType.Hierarchy).Name, args);
                        memberDefns = new CompareTM1MemberDefns();
                    }
                    // Attributes are looked up under the Members item's parent, so they must
                    // already be in the tree. The search goes through all descendants, and only
                    // items included for these args are kept.
                    attrTreeItems = treeItem.ParentTreeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true).Where(attr => attr.IsIncluded(args)).ToList();
                    if (isMigrateExport)
                    {
                        // A migration keeps only attributes whose own action copies or overwrites
                        // values. The others are left out of the member fetch, so their values are
                        // neither loaded nor written.
                        attrTreeItems = attrTreeItems.Where(attr => attr.MigrateAction == MigrateActionType.CopyValues || attr.MigrateAction == MigrateActionType.OverwriteValues).ToList();
                    }
                    var dimName2 = treeItem.FirstParentOfType(ObjectType.Dimension).Name;
                    // Fetching members with these attribute names also writes each attribute's
                    // values, as JSON, into that attribute item's source or destination content.
                    memberDefns = GetTM1DefnMembers(dimName2, treeItem.FirstParentOfType(ObjectType.Hierarchy).Name, treeItem, attrTreeItems, args);
                    // In a compare, per-member attributes are cleared from the member tree. Their
                    // values then remain only in the attribute items' content set during the
                    // fetch.
                    if (!isMigrateExport && !isSTExport)
                    {
                        ClearMemberAttributeRecursive(memberDefns.Members);
                    }
                    // Null in a compare, because the attribute definitions are only loaded for
                    // migrate and snapshot runs.
                    memberDefns.AttrDefns = compareTM1MemberAttrDefns;
                    compareDefn.ObjectDefn = memberDefns;
                    // The value write is attached to the last included attribute. When that
                    // attribute's CopyValues or OverwriteValues step runs in MigrateCompareDefn,
                    // the members' attribute values are written once.
                    lastIncludedAttr = attrTreeItems.LastOrDefault();
                    if ((lastIncludedAttr != null) && updateMemberAttrDependency && isMigrateExport)
                    {
                        // Only migrations set this link, and only when UpdateDependencyDefns
                        // allows it. An earlier link on that attribute is replaced.
                        lastIncludedAttr.Reference.DependencyCompareDefn = new CompareDefn(memberDefns, MigrateActionType.CopyValues, treeItem);
                    }
                    break;
                case ObjectType.Attribute:
                    // Exact MigrationArgs type check, made in the same way as isSTExport.
                    var isMigrateExportAttribute = args.GetType() == typeof(MigrationArgs);
                    var migrateActionType = MigrateActionType.None;
                    // The hierarchy must contain a Members item, because First throws when there
                    // is none.
                    var treeItemMembers = treeItem.FirstParentOfType(ObjectType.Hierarchy).FindChildTreeItemsByObjectType(ObjectType.Members, true).First();
                    // Migrate and snapshot runs build a new, bare attribute definition from the
                    // server's list instead of reusing tree content.
                    if (isMigrateExportAttribute || isSTExport)
                    {
                        var dimNameAttr = treeItem.FirstParentOfType(ObjectType.Dimension).Name;
                        var hierNameAttr = treeItem.FirstParentOfType(ObjectType.Hierarchy).Name;
                        if (isMigrateExportAttribute)
                        {
                            // The run-wide action from the args, not the attribute item's own
                            // action, decides below whether values are loaded.
                            migrateActionType = (args as MigrationArgs).MigrateAction;
                        }
                        compareTM1MemberAttrDefns = GetTM1DefnAttributes(dimNameAttr, hierNameAttr, args);
                        // Both names pass through Extensions.CleanTM1Name before comparison, so a
                        // tree name and a server name that differ only in what that method changes
                        // still match.
                        var compareTM1AttributeDefn = compareTM1MemberAttrDefns.AttributeDefinitions.FirstOrDefault(x => Extensions.CleanTM1Name(x.Name) == Extensions.CleanTM1Name(treeItem.Name));
                        if (compareTM1AttributeDefn != null)
                        {
                            // The new object keeps only the name, dimension, hierarchy and type. A
                            // name with no match leaves ObjectDefn null, and then no migrate
                            // action is copied at the end.
                            compareTM1AttributeDefn = new CompareTM1AttributeDefn(compareTM1AttributeDefn.Name, dimNameAttr, hierNameAttr, compareTM1AttributeDefn.AttributeType);
                        }
                        compareDefn.ObjectDefn = compareTM1AttributeDefn;
                    }
                    else if (treeItem.SourceServer != null && treeItem.SourceServer.Name == Name)
                    {
                        // Compares reuse the definition already read for this side of the tree
                        // item. The side is chosen by matching the source server's name against
                        // this server's name.
                        compareDefn = treeItem.SourceCompareDefn;
                    }
                    else
                    {
                        // Otherwise this server is taken to be the destination side.
                        compareDefn = treeItem.DestinationCompareDefn;
                    }
                    // True when the Members item itself is not part of the run. In that case the
                    // last included attribute loads the members, so attribute values are still
                    // compared or migrated.
                    var isLastAttrIncluded = !treeItemMembers.IsIncluded(args);
                    var shouldMigrateValues = true;
                    if (isMigrateExportAttribute)
                    {
                        // In a migration only the run-wide CopyValues or OverwriteValues actions
                        // load values here. Compares and snapshots always may.
                        shouldMigrateValues = (migrateActionType == MigrateActionType.CopyValues) || (migrateActionType == MigrateActionType.OverwriteValues);
                    }
                    // Only the last included attribute under its parent does the member fetch, so
                    // the hierarchy is read once instead of once per attribute.
                    if (isLastAttrIncluded && treeItem.IsLastIncludedChild(args) && shouldMigrateValues)
                    {
                        attrTreeItems = (from attr in treeItem.ParentTreeItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true) where attr.IsIncluded(args) select attr).ToList();
                        if (isMigrateExportAttribute)
                        {
                            attrTreeItems = (from attr in attrTreeItems where attr.MigrateAction == MigrateActionType.CopyValues || attr.MigrateAction == MigrateActionType.OverwriteValues select attr).ToList();
                        }

                        // The member limit is checked only on this path, right before the fetch.
                        CheckMemberLimit(treeItem, this);
                        var dimNameMembers = treeItem.FirstParentOfType(ObjectType.Dimension).Name;
                        var hierNameMembers = treeItem.FirstParentOfType(ObjectType.Hierarchy).Name;
                        // The attribute item is passed instead of the Members item. The member
                        // lookup in GetTM1DefnMembers therefore depends on this attribute's own
                        // MigrateAction.
                        memberDefns = GetTM1DefnMembers(dimNameMembers, hierNameMembers, treeItem, attrTreeItems, args);
                        memberDefns.AttrDefns = compareTM1MemberAttrDefns;

                        // The member JSON is stored on the Members item even though that item is
                        // not included, so that item's content is filled for this server's side. A
                        // null IsSourceConnection counts as the destination.
                        if (Connection.IsSourceConnection != null && Connection.IsSourceConnection.Value)
                        {
                            treeItemMembers.SourceContent = Utils.ESObjectToString(memberDefns, ESObjects.OutputFormat.Json);
                        }
                        else
                        {
                            treeItemMembers.DestinationContent = Utils.ESObjectToString(memberDefns, ESObjects.OutputFormat.Json);
                        }
                        if (updateMemberAttrDependency)
                        {
                            // Set on this attribute's own Reference, which is the link
                            // MigrateCompareDefn follows for CopyValues and OverwriteValues.
                            treeItem.Reference.DependencyCompareDefn = new CompareDefn(memberDefns, MigrateActionType.CopyValues, treeItemMembers);
                        }
                    }
                    break;
                case ObjectType.Process:
                    RenneNia.Error err = null;
                    // Any error returned by the process reader stays local to this case.
                    compareDefn.ObjectDefn = GetTM1DefnProcess(treeItem.Name, args, out err);
                    break;
                case ObjectType.Rule:
                    compareDefn.ObjectDefn = GetTM1DefnRule(treeItem.FirstParentOfType(ObjectType.Cube).Name, args);
                    break;
                case ObjectType.Subset:
                case ObjectType.PrivateSubset:
                    // The limit is checked against the whole hierarchy, not the subset, before the
                    // subset is read.
                    CheckMemberLimit(treeItem, this);
                    compareDefn.ObjectDefn = GetTM1DefnSubset(treeItem, args);
                    break;
                case ObjectType.View:
                case ObjectType.PrivateView:
                    // One reader serves both view kinds, and only the private flag differs.
                    if (treeItem.Object == ObjectType.View)
                    {
                        compareDefn.ObjectDefn = GetTM1DefnView(treeItem.Name, treeItem.FirstParentOfType(ObjectType.Cube).Name, false, args);
                    }
                    else if (treeItem.Object == ObjectType.PrivateView)
                    {
                        compareDefn.ObjectDefn = GetTM1DefnView(treeItem.Name, treeItem.FirstParentOfType(ObjectType.Cube).Name, true, args);
                    }
                    break;
            }

            // The tree item's migrate action is copied only when an object definition was
            // produced. Without one, the returned definition keeps its initial action.
            if (compareDefn != null && compareDefn.ObjectDefn != null)
            {
                compareDefn.MigrateAction = treeItem.MigrateAction;
            }
            return compareDefn;
        }

        /// <summary>
        /// Adds up the member counts of the listed dimensions and throws when the total passes
        /// MaxMembersToProcess. Whenever it returns, it returns false. For example, dimensions with
        /// 100, 200 and 300 members give 600, which throws for a limit of 500.
        /// </summary>
        private static bool ViewMemberLimitExceeded(ESList esList, string cubeName, string viewName, TM1Server tm1Server)
        {
            var cellCount = 0;
            // Read from application settings on every call, so a changed option applies at once.
            var memberLimit = Properties.Settings.Default.MaxMembersToProcess;

            foreach (ESDimensionItem dimItem in esList.Items)
            {
                cellCount += dimItem.MemberCount;
            }

            // A limit of zero or less turns the check off.
            if (cellCount > memberLimit && memberLimit > 0)
            {
                // Example message: "View [Sales] on Cube [Plan] on Server [S1] has more members
                // than the limit set in Options of 500 members." An empty view or server name
                // drops that part.
                var msg = (string.IsNullOrEmpty(viewName) ? string.Empty : "View [" + viewName + "] on ") +
                          "Cube [" + cubeName + "] " +
                          (string.IsNullOrEmpty(tm1Server.Name) ? string.Empty : "on Server [" + tm1Server.Name + "] ") +
                          "has more members than the limit set in Options of " + memberLimit + " members.";

                throw new Exception(msg);
            }

            return false;
        }

        /// <summary>
        /// Get application from TM1 server via ODATA
        /// </summary>
        /// <param name="treeItem"></param>
        /// <returns></returns>
        public CompareTM1ApplicationDefn GetTM1DefnApplication(TreeItem treeItem, Args args)
        {
            // The application name comes from the tree item, and its folder comes from the chain
            // of parent items.
            var name = treeItem.Name;
            var tm1Folder = "/";
            TreeItem parent = treeItem.ParentTreeItem;
            // Walks up and prepends each parent's name until it reaches a parent named
            // applications in any letter case. An item under Applications, Finance, Reports gets
            // tm1Folder "/Finance/Reports/".
            while (parent != null)
            {
                if (parent.Name.ToLower() == "applications")
                    break;
                // Insert at index 0 puts each higher folder in front, so the nearest parent ends
                // up last.
                tm1Folder = tm1Folder.Insert(0, "/" + parent.Name);
                parent = parent.ParentTreeItem;
            }
            ESApplicationDefn applicationDefn = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                // Requested under the Applications root, and only while connected.
                applicationDefn = _tm1ApiNetManager.TM1ApplicationDefnGet(name, "Applications/" + tm1Folder, true);
            }
            // Sets TM1Path to the folder path built above, relative to Applications.
            // CopyApplicationDefn and DeleteApplicationDefn later rebuild full paths from it.
            applicationDefn.TM1Path = tm1Folder;

            // The args decide whether the reference and timestamp fields are kept; a compare drops
            // them.
            return ConvertToCompareTM1ApplicationDefn(applicationDefn, args);
        }

        /// <summary>
        /// Get attribute from TM1 server via ODATA
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <returns></returns>
        public CompareTM1AttributeDefns GetTM1DefnAttributes(string dimName, string hierarchyName, Args args)
        {
            // An empty definition for this dimension and hierarchy is both the result being filled
            // and the source of the cache key.
            var compareTM1AttributeDefns = new CompareTM1AttributeDefns(dimName, hierarchyName);
            // The cache key is this server's name plus the GetHashCode of that empty definition.
            // The filled result is stored below under the same key.
            var cachedObject = ContentCache.Get(this.Name, compareTM1AttributeDefns.GetHashCode());
            if (cachedObject != null)
            {
                return cachedObject as CompareTM1AttributeDefns;
            }

            // When not connected the definition stays empty but is still stored. Later calls with
            // the same key then return the empty result from the cache.
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                List<ESAttribute> attributes = _tm1ApiNetManager.TM1DimensionAttributes(dimName, hierarchyName);
                if (attributes != null)
                {
                    // Sorted by name, so the order does not depend on how the server lists
                    // attributes.
                    attributes = (from x in attributes orderby x.Name select x).ToList();
                    foreach (var attribute in attributes)
                    {
                        // The type given to the constructor is replaced by the server's data type
                        // on the next line.
                        var attrDefn = new CompareTM1AttributeDefn(attribute.Name, dimName, hierarchyName, ESAttributeType.String);
                        attrDefn.AttributeType = attribute.DataType;
                        compareTM1AttributeDefns.AttributeDefinitions.Add(attrDefn);
                    }
                }
            }
            // Stored after filling, so the next request for this dimension and hierarchy skips the
            // server.
            ContentCache.Store(this.Name, compareTM1AttributeDefns.GetHashCode(), compareTM1AttributeDefns);
            return compareTM1AttributeDefns;
        }

        /// <summary>
        /// Get chore from TM1 server via ODATA
        /// </summary>
        /// <param name="choreName"></param>
        /// <returns></returns>
        public CompareTM1ChoreDefn GetTM1DefnChore(string choreName, Args args)
        {
            // Stays null when not connected.
            ESChoreDefn choreDefn = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                choreDefn = _tm1ApiNetManager.TM1ChoreDefnGet(choreName);
            }
            // OmitTrivialProperties is passed, but the chore converter copies the same fields
            // either way.
            return TM1Server.ConvertToCompareTM1ChoreDefn(choreDefn, args.OmitTrivialProperties);
        }

        /// <summary>
        /// Get cube from TM1 server via ODATA
        /// </summary>
        /// <param name="cubeName"></param>
        /// <returns></returns>
        public CompareTM1CubeDefn GetTM1DefnCube(string cubeName, Args args)
        {
            // A cube's structure is read as a view definition, whose axes list the cube's
            // dimensions.
            ESViewDefn cubeDefn = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                cubeDefn = _tm1ApiNetManager.TM1CubeDefnGet(cubeName);
            }
            // The cube converter fills CubeDimensions, which CopyCubeDefn compares against the
            // server's cube list.
            return TM1Server.ConvertToCompareTM1CubeDefn(cubeDefn, args.OmitTrivialProperties);
        }

        /// <summary>
        /// Get dimension from TM1 server via ODATA
        /// </summary>
        /// <param name="dimensionName"></param>
        /// <returns></returns>
        public CompareTM1DimensionDefn GetTM1DefnDimension(string dimensionName, Args args)
        {
            //This is a container definition only, does not contain data until member defns, hierarchy defns, and/or subsets are retrieved from the server
            return new CompareTM1DimensionDefn(dimensionName);
        }

        /// <summary>
        /// Get hierarchy from TM1 server via ODATA
        /// </summary>
        /// <param name="dimensionName"></param>
        /// <param name="hierarchyName"></param>
        /// <returns></returns>
        public CompareTM1HierarchyDefn GetTM1DefnHierarchy(string dimensionName, string hierarchyName, Args args)
        {
            //This is a container definition only, does not contain data until member defns are retrieved from the server
            return new CompareTM1HierarchyDefn(dimensionName, hierarchyName);
        }

        /// <summary>
        /// Get members from TM1 server via ODATA
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <returns></returns>
        public CompareTM1MemberDefns GetTM1DefnMembers(string dimName, string hierarchyName, TreeItem treeItem, List<TreeItem> attrItems, Args args)
        {
            // Returned with no members when there is no connected manager.
            var compareTM1MemberDefns = new CompareTM1MemberDefns(dimName, hierarchyName, true);
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                // MDX that lists every member of the hierarchy in hierarchical order. For example,
                // dimension Region with hierarchy Region gives "{ Hierarchize(
                // [Region].[Region].Members ) }".
                var mdx = "{ Hierarchize( [" + dimName + "].[" + hierarchyName + "].Members ) }";
                // Only CompareArgs request ascending order. Migrate and snapshot runs use no sort.
                var sortDirection = ESSubsetSortDirection.None;
                if (args is CompareArgs)
                {
                    sortDirection = ESSubsetSortDirection.ASC;
                }
                // Names of the attributes to load with each member, taken from the given attribute
                // tree items. A null list requests none.
                var attrs = new List<string>();
                if (attrItems != null)
                {
                    foreach (var ti in attrItems)
                    {
                        attrs.Add(ti.Name);
                    }
                }
                // The member lookup is built only when the tree item's action is Copy, Overwrite,
                // CopyValues or OverwriteValues.
                var migrateActions = treeItem.MigrateAction == MigrateActionType.Copy ||
                                     treeItem.MigrateAction == MigrateActionType.Overwrite ||
                                     treeItem.MigrateAction == MigrateActionType.OverwriteValues ||
                                     treeItem.MigrateAction == MigrateActionType.CopyValues;
                // One call returns the full member tree. The requested attribute values are then
                // read from the members below.
                var subset = _tm1ApiNetManager.TM1DimensionMembersByMDX(dimName, hierarchyName, mdx, false, sortDirection, attrs, false, true, true, false, false);

                // Members stays as the manager returned it; the omission step at the end may still
                // strip it.
                compareTM1MemberDefns.Members = subset.Members;
                if (migrateActions)
                {
                    // Built from the member tree before any stripping, so it is based on the
                    // members as fetched.
                    compareTM1MemberDefns.MemberLookup = Utils.LoadMemberLookup(compareTM1MemberDefns.Members);
                }

                if (attrItems != null)
                {
                    // Values are only collected when members came back. An empty or missing member
                    // list goes to the other branch below.
                    if (compareTM1MemberDefns.Members != null && compareTM1MemberDefns.Members.Count > 0)
                    {
                        foreach (var attrItem in attrItems)
                        {
                            var compareTM1Attrs = new CompareTM1Attributes();
                            // Walks the member tree and gathers this attribute's value for each
                            // member into the list.
                            Utils.GetMemberAttributeRecursive(compareTM1MemberDefns.Members, compareTM1Attrs.Attributes, attrItem.Name);

                            //Sort the list
                            compareTM1Attrs.Attributes.Sort(delegate(CompareTM1Attribute x, CompareTM1Attribute y)
                            {
                                // Sorting by member ID with string.Compare gives an order that
                                // does not depend on where members sit in the hierarchy.
                                return string.Compare(x.MemberID, y.MemberID);
                            });

                            // IsSourceConnection decides which side of the attribute item receives
                            // the JSON. A null value counts as the destination.
                            if (Connection.IsSourceConnection != null && Connection.IsSourceConnection.Value)
                            {
                                attrItem.SourceContent = Utils.ESObjectToString(compareTM1Attrs, ESObjects.OutputFormat.Json);
                            }
                            else
                            {
                                attrItem.DestinationContent = Utils.ESObjectToString(compareTM1Attrs, ESObjects.OutputFormat.Json);
                            }
                        }
                    }
                    else
                    {
                        //Set the attribute values to default so they can still exist after a migration
                        var attrDefns = GetTM1DefnAttributes(compareTM1MemberDefns.DimName, compareTM1MemberDefns.HierarchyName, args);
                        // Only attributes found by exact name in this server's definitions get
                        // content here. Others keep whatever content they already had.
                        foreach (var attrItem in attrItems)
                        {
                            var compareAttrDefn = attrDefns.AttributeDefinitions.FirstOrDefault(x => x.Name == attrItem.Name);
                            if (compareAttrDefn != null)
                            {
                                if (Connection.IsSourceConnection != null && Connection.IsSourceConnection.Value)
                                {
                                    attrItem.SourceContent = Utils.ESObjectToString(compareAttrDefn, ESObjects.OutputFormat.Json);
                                }
                                else
                                {
                                    attrItem.DestinationContent = Utils.ESObjectToString(compareAttrDefn, ESObjects.OutputFormat.Json);
                                }
                            }
                        }
                    }
                }
                // Stripping runs last, after attribute values were taken from the members, so it
                // does not affect the JSON already stored on the attribute items.
                if (args.OmitTrivialProperties)
                {
                    OmitMembersTrivialPropertiesRecursive(compareTM1MemberDefns.Members);
                }
            }
            return compareTM1MemberDefns;
        }

        /// <summary>
        /// Sets Attributes to null on every member at every depth. A null list ends the recursion.
        /// </summary>
        private void ClearMemberAttributeRecursive(List<ESMember> members)
        {
            if (members != null)
            {
                foreach (var member in members)
                {
                    member.Attributes = null;
                    ClearMemberAttributeRecursive(member.Children);
                }
            }
        }

        /// <summary>
        /// Removes links and attributes from each member, depth first, so a serialized tree keeps
        /// names, structure and the remaining fields.
        /// </summary>
        private static void OmitMembersTrivialPropertiesRecursive(List<ESMember> members)
        {
            if (members != null)
            {
                foreach (var member in members)
                {
                    // Parent and hierarchy back references are dropped here together with the
                    // dimension-wide child and parent lists.
                    member.DimensionChildren = null;
                    member.DimensionParents = null;
                    member.Hierarchy = null;
                    member.Parent = null;
                    member.Attributes = null;
                    // An empty Children list becomes null, and the recursive call for it then
                    // returns at once.
                    if ((member.Children != null) && (member.Children.Count == 0))
                    {
                        member.Children = null;
                    }
                    OmitMembersTrivialPropertiesRecursive(member.Children);
                }
            }
        }

        /// <summary>
        /// Flattens a member tree into AttributeValueDefnsQueue keyed by member ID. Each entry
        /// holds that member's attribute names, types and values.
        /// </summary>
        private static void StoreAttributeValuesRecursive(string dimName, List<ESMember> members, ref CompareTM1MemberDefns memberDefns)
        {
            // An ArgumentException ends the loop at this level of the recursion only. The caller's
            // level catches nothing and goes on with its next member, and entries added earlier
            // remain.
            try
            {
                foreach (var member in members)
                {
                    var compareTM1AttributeValueDefns = new CompareTM1AttributeValueDefns(new CompareTM1MemberDefn(member.Name, member.ID, dimName, member.Weight, member.Type, member.Hierarchy, null));
                    // Each member here must carry a non-null Attributes list.
                    foreach (var attr in member.Attributes)
                    {
                        var attrValue = new CompareTM1AttributeValueDefn(attr.DataType, attr.Name, attr.Value);
                        compareTM1AttributeValueDefns.AttributeValueDefinitions.Add(attrValue);
                    }
                    // A parent is added before its children.
                    memberDefns.AttributeValueDefnsQueue.Add(member.ID, compareTM1AttributeValueDefns);
                    if (member.Children != null)
                    {
                        StoreAttributeValuesRecursive(dimName, member.Children, ref memberDefns);
                    }
                }
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>
        /// Get process from TM1 server via ODATA
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public CompareTM1ProcessDefn GetTM1DefnProcess(string processName, Args args, out RenneNia.Error err)
        {
            ESProcessDefn processDefn = null;
            // err is always set to null here.
            err = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                processDefn = _tm1ApiNetManager.TM1ProcessDefnGet(processName);
            }
            // The omit flag is passed along to the converter unchanged.
            return TM1Server.ConvertToCompareTM1ProcessDefn(processDefn, args.OmitTrivialProperties);
        }

        public ESProcessDatasource GetTM1ProcessDataSource(string processName)
        {
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                // Only the datasource section is requested, since callers need just that part.
                var filters = new ProcessDefnQueryFilters();
                filters.IncludeData = false;
                filters.IncludeEpilog = false;
                filters.IncludeMetadata = false;
                filters.IncludeParameters = false;
                filters.IncludeProlog = false;
                filters.IncludeVariables = false;
                filters.IncludeDatasource = true;

                // Throws if the manager returns no definition; there is no fallback.
                return _tm1ApiNetManager.TM1ProcessDefnGet(processName, filters).Datasource;
            }
            // Null when not connected.
            return null;
        }

        /// <summary>
        /// Get rule from TM1 server via ODATA
        /// </summary>
        /// <param name="cubeName"></param>
        /// <returns></returns>
        public CompareTM1RuleDefn GetTM1DefnRule(string cubeName, Args args)
        {
            ESRuleDefn ruleDefn = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                ruleDefn = _tm1ApiNetManager.TM1CubeRuleDefnGet(cubeName);
            }
            // Line feeds become carriage returns and surrounding whitespace is trimmed, so
            // "A\nB\n" is kept as "A\rB". CreateRuleDefn turns carriage returns back into line
            // feeds before writing.
            ruleDefn.Rule = ruleDefn.Rule.Replace("\n", "\r").Trim();
            return TM1Server.ConvertToCompareTM1RuleDefn(ruleDefn, args.OmitTrivialProperties);
        }

        /// <summary>
        /// Get subset from TM1 server via ODATA
        /// </summary>
        /// <param name="treeItem"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public CompareTM1SubsetDefn GetTM1DefnSubset(TreeItem treeItem, Args args)
        {
            ESSubsetDefn subsetDefn = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                // The private flag comes from the tree item's object type, PrivateSubset or not.
                subsetDefn = _tm1ApiNetManager.TM1SubsetDefnGet(treeItem.FirstParentOfType(ObjectType.Dimension).Name, treeItem.FirstParentOfType(ObjectType.Hierarchy).Name, treeItem.Name, treeItem.Object == ObjectType.PrivateSubset);
            }
            return TM1Server.ConvertToCompareTM1SubsetDefn(subsetDefn, args.OmitTrivialProperties);
        }

        /// <summary>
        /// Get view from TM1 server via ODATA
        /// </summary>
        /// <param name="cubeName"></param>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public CompareTM1ViewDefn GetTM1DefnView(string viewName, string cubeName, bool privateView, Args args)
        {
            ESViewDefn viewDefn = null;
            if (_tm1ApiNetManager != null && _tm1ApiNetManager.IsConnected())
            {
                viewDefn = _tm1ApiNetManager.TM1ViewDefnGet(cubeName, viewName, 0, privateView);
            }
            // The private flag is used for the read and also stored on the resulting definition.
            return TM1Server.ConvertToCompareTM1ViewDefn(viewDefn, args.OmitTrivialProperties, privateView);
        }

        /// <summary>
        /// Call TM1_ODATA method to get the member count for a dim-hier-subset
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <param name="subsetName"></param>
        /// <returns></returns>
        public int GetTM1MemberCount(string dimName, string hierarchyName, string subsetName = "")
        {
            int count = 0;
            // A null or empty subset name counts the whole hierarchy. Otherwise only that subset's
            // members are counted.
            if (string.IsNullOrEmpty(subsetName))
            {
                count = _tm1ApiNetManager.TM1DimensionSizeGet(dimName, hierarchyName);
            }
            else
            {
                count = _tm1ApiNetManager.TM1SubsetSizeGet(dimName, hierarchyName, subsetName);
            }
            return count;
        }

        #endregion

        #region Methods to migrate TM1 Objects

        /// <summary>
        /// Copy application to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        public void CopyApplicationDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            // ObjectDefn is cast without a check. MigrateCompareDefn calls this only for
            // application definitions.
            var compareTM1ApplicationDefn = compareDefn.ObjectDefn as CompareTM1ApplicationDefn;

            // A blank name is reported through errorInfo.Message, not the error list, and nothing
            // is written.
            if (string.IsNullOrEmpty(compareTM1ApplicationDefn.Name))
            {
                errorInfo.Message = "Application name cannot be blank.";
                return;
            }

            // Folders take their own path; every other type needs a TM1Path.
            if (compareTM1ApplicationDefn.ApplicationTypeEnum == ESApplicationType.Folder)
            {
                // Folders are only created, never patched, so an existing folder is left as it is.
                if (!ObjectExistsOnServer(compareDefn.TreeItem))
                {
                    // The path joins TM1Path and the name with one slash, so "Finance" or
                    // "Finance/" with "Reports" gives "Finance/Reports". An empty TM1Path gives
                    // just the name.
                    var path = compareTM1ApplicationDefn.TM1Path;
                    if (!string.IsNullOrEmpty(path))
                    {
                        if (!path.EndsWith("/"))
                            path += "/";
                        path += compareTM1ApplicationDefn.Name;
                    }
                    else
                    {
                        path = compareTM1ApplicationDefn.Name;
                    }
                    _tm1ApiNetManager.TM1FolderAdd(path);
                }
            }
            else
            {
                // Every non-folder application needs a folder path before it can be written.
                if (string.IsNullOrEmpty(compareTM1ApplicationDefn.TM1Path))
                {
                    errorInfo.Message = "TM1 path cannot be blank.";
                    return;
                }

                var applicationDefn = new ESApplicationDefn();

                if (compareTM1ApplicationDefn.ApplicationTypeEnum == ESApplicationType.Blob)
                {
                    applicationDefn = new ESApplicationDefn();
                    // Blob data is sent as an empty string when none was read.
                    applicationDefn.Data = compareTM1ApplicationDefn.Data ?? string.Empty;
                    applicationDefn.Name = compareTM1ApplicationDefn.Name;
                    applicationDefn.ID = compareTM1ApplicationDefn.ID;
                    applicationDefn.TM1Path = compareTM1ApplicationDefn.TM1Path;
                    applicationDefn.ApplicationTypeEnum = ESApplicationType.Blob;
                    // Whether the object exists on this server decides create or patch, and the
                    // same rule applies in the non-blob branch below.
                    if (!ObjectExistsOnServer(compareDefn.TreeItem))
                    {
                        _tm1ApiNetManager.TM1ApplicationCreate(applicationDefn);
                    }
                    else
                    {
                        _tm1ApiNetManager.TM1ApplicationPatch(applicationDefn);
                    }
                }
                else
                {
                    var reference = compareTM1ApplicationDefn.Reference;
                    // References that point at a TM1 server are pointed at this connection's
                    // server name. Other references pass through unchanged.
                    if (compareTM1ApplicationDefn.Reference.StartsWith(@"TM1://"))
                    {
                        var indexFirstSlash = "TM1://".Length + 1;
                        // Number of characters from index 7 up to that slash.
                        var length = compareTM1ApplicationDefn.Reference.IndexOf("/", indexFirstSlash) - indexFirstSlash;
                        reference = @"TM1://" + _connection.ServerName + reference.Substring(indexFirstSlash + length, reference.Length - length - indexFirstSlash);
                    }
                    var applicationDefinition = new ESApplicationDefn();
                    applicationDefinition.Name = compareTM1ApplicationDefn.Name;
                    applicationDefinition.ID = compareTM1ApplicationDefn.ID;
                    applicationDefinition.TM1Path = compareTM1ApplicationDefn.TM1Path;
                    applicationDefinition.Reference = reference;
                    applicationDefinition.URL = compareTM1ApplicationDefn.URL;
                    applicationDefinition.ApplicationTypeEnum = compareTM1ApplicationDefn.ApplicationTypeEnum;
                    if (!ObjectExistsOnServer(compareDefn.TreeItem))
                    {
                        _tm1ApiNetManager.TM1ApplicationCreate(applicationDefinition);
                    }
                    else
                    {
                        _tm1ApiNetManager.TM1ApplicationPatch(applicationDefinition);
                    }

                }
            }
        }

        /// <summary>
        /// Delete application from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ApplicationDefn"></param>
        /// <param name="errorInfo"></param>
        public void DeleteApplicationDefn(CompareTM1ApplicationDefn compareTM1ApplicationDefn, ref RenneNia.Error errorInfo)
        {
            // Same blank-name rule as the copy path: only the message is set.
            if (string.IsNullOrEmpty(compareTM1ApplicationDefn.Name))
            {
                errorInfo.Message = "Application name cannot be blank.";
                return;
            }

            if (compareTM1ApplicationDefn.ApplicationTypeEnum == ESApplicationType.Folder)
            {
                // The folder path is TM1Path, a slash and the name, or just the name when TM1Path
                // is empty. For example, "Finance" with "Reports" gives "Finance/Reports".
                var path = compareTM1ApplicationDefn.TM1Path;
                if (!string.IsNullOrEmpty(path))
                {
                    path += @"/" + compareTM1ApplicationDefn.Name;
                }
                else
                {
                    path = compareTM1ApplicationDefn.Name;
                }
                _tm1ApiNetManager.TM1FolderDelete(path);
            }
            else
            {
                if (string.IsNullOrEmpty(compareTM1ApplicationDefn.TM1Path))
                {
                    compareTM1ApplicationDefn.TM1Path += @"/";
                    errorInfo.Message = "TM1 path cannot be blank.";
                    return;
                }
                // Files are deleted by ID within their folder, and the manager can add problems to
                // errorInfo.
                _tm1ApiNetManager.TM1ApplicationFileDelete(compareTM1ApplicationDefn.ID, compareTM1ApplicationDefn.TM1Path, ref errorInfo);
            }
        }

        /// <summary>
        /// Copy attribute definition to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateAttributeDefns(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            // Gathers one batch of attributes to insert for the whole collection.
            var compareTM1AttributeDefns = compareDefn.ObjectDefn as CompareTM1AttributeDefns;
            var esAttributes = new List<TM1AttributeDefn>();
            if (compareTM1AttributeDefns.AttributeDefinitions != null)
            {
                // Each attribute is checked against this server's tree before being added to the
                // batch.
                foreach (CompareTM1AttributeDefn attributeDefn in compareTM1AttributeDefns.AttributeDefinitions)
                {
                    //Check if the attribute should be dropped/re-added because of type change
                    var shouldCreate = false;
                    if (compareDefn.TreeItem != null)
                    {
                        // Looks for the tree child named like the attribute.
                        var attributeTreeItem = compareDefn.TreeItem.FindChildTreeItemByName(attributeDefn.Name, false);
                        if (attributeTreeItem != null && ObjectExistsOnServer(attributeTreeItem))
                        {
                            // Here shouldCreate marks an attribute that already exists on this
                            // server and is to be skipped. It is cleared only when the existing
                            // attribute has another type and has just been deleted, so the batch
                            // holds new and retyped attributes.
                            shouldCreate = true;
                            CompareDefn attributeDefnOnDestination = null;
                            // This server's own definition is taken from whichever side of the
                            // tree item it fills, with the destination checked first.
                            if ((attributeTreeItem.DestinationServer != null) && attributeTreeItem.DestinationServer.Name == this.Name)
                            {
                                attributeDefnOnDestination = attributeTreeItem.DestinationCompareDefn;
                            }
                            else if ((attributeTreeItem.SourceServer != null) && attributeTreeItem.SourceServer.Name == this.Name)
                            {
                                attributeDefnOnDestination = attributeTreeItem.SourceCompareDefn;
                            }

                            if (attributeDefnOnDestination != null && attributeDefnOnDestination.ObjectDefn != null && attributeDefnOnDestination.ObjectDefn is CompareTM1AttributeDefn)
                            {
                                if ((attributeDefnOnDestination.ObjectDefn as CompareTM1AttributeDefn).AttributeType != attributeDefn.AttributeType)
                                {
                                    // A type change is applied by deleting the attribute here and
                                    // inserting it again in the batch.
                                    _tm1ApiNetManager.TM1AttributeDelete(attributeDefn.DimName, attributeDefn.HierarchyName, attributeDefn.Name, ref errorInfo);
                                    shouldCreate = false;
                                }
                            }
                        }
                    }
                    if (!shouldCreate)
                    {
                        var attribute = new TM1AttributeDefn();
                        attribute.AttributeType = attributeDefn.AttributeType;
                        attribute.Name = attributeDefn.Name;
                        esAttributes.Add(attribute);
                    }
                }
                // Nothing is sent when every attribute was skipped.
                if (esAttributes.Count > 0)
                {
                    _tm1ApiNetManager.TM1AttributesInsert(compareTM1AttributeDefns.DimName, compareTM1AttributeDefns.HierarchyName, esAttributes);
                }
            }
        }

        /// <summary>
        /// Copy attribute to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateAttributeDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            //Check if the attribute should be dropped/re-added because of type change
            var shouldCreate = ObjectExistsOnServer(compareDefn.TreeItem);
            // shouldCreate starts true when the attribute exists here, meaning skip, under the
            // same rule as CreateAttributeDefns.
            if (shouldCreate)
            {
                CompareDefn attributeDefnOnDestination = null;
                // The destination side is checked before the source side, matched by server name.
                if ((compareDefn.TreeItem.DestinationServer != null) && compareDefn.TreeItem.DestinationServer.Name == this.Name)
                {
                    attributeDefnOnDestination = compareDefn.TreeItem.DestinationCompareDefn;
                }
                else if ((compareDefn.TreeItem.SourceServer != null) && compareDefn.TreeItem.SourceServer.Name == this.Name)
                {
                    attributeDefnOnDestination = compareDefn.TreeItem.SourceCompareDefn;
                }
                if (attributeDefnOnDestination != null && attributeDefnOnDestination.ObjectDefn != null && attributeDefnOnDestination.ObjectDefn is CompareTM1AttributeDefn)
                {
                    var esAttr = (compareDefn.ObjectDefn as CompareTM1AttributeDefn);
                    // Only a type difference leads to delete and reinsert. Matching types leave
                    // the attribute as it is.
                    if ((attributeDefnOnDestination.ObjectDefn as CompareTM1AttributeDefn).AttributeType != esAttr.AttributeType)
                    {
                        _tm1ApiNetManager.TM1AttributeDelete(esAttr.DimName, esAttr.HierarchyName, esAttr.Name, ref errorInfo);
                        shouldCreate = false;
                    }
                }
            }

            // Inserts the attribute, then marks the same-named attribute item under each hierarchy
            // of the dimension as present on this server.
            if (!shouldCreate)
            {
                var compareTM1AttributeDefn = compareDefn.ObjectDefn as CompareTM1AttributeDefn;
                _tm1ApiNetManager.TM1AttributeInsert(compareTM1AttributeDefn.DimName, compareTM1AttributeDefn.HierarchyName, compareTM1AttributeDefn.Name, compareTM1AttributeDefn.AttributeType, ref errorInfo);
                // All hierarchy items below the dimension item, found through all descendants.
                var aliasTreeItems = compareDefn.TreeItem.FirstParentOfType(ObjectType.Dimension).FindChildTreeItemsByObjectType(ObjectType.Hierarchy, true);
                foreach (var hierItem in aliasTreeItems)
                {
                    // Matched by exact name against the attribute being migrated. Hierarchies
                    // without it are skipped.
                    var topLevelAliasItem = hierItem.FindChildTreeItemsByObjectType(ObjectType.Attribute, true).FirstOrDefault(x => x.Name == compareDefn.TreeItem.Name);
                    if (topLevelAliasItem != null)
                    {
                        UpdateStatus(topLevelAliasItem);
                    }
                }
            }
        }

        /// <summary>
        /// Delete attribute from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1AttributeDefn"></param>
        /// <param name="errorInfo"></param>
        public void DeleteAttributeDefn(CompareTM1AttributeDefn compareTM1AttributeDefn, ref RenneNia.Error errorInfo)
        {
            _tm1ApiNetManager.TM1AttributeDelete(compareTM1AttributeDefn.DimName, compareTM1AttributeDefn.HierarchyName, compareTM1AttributeDefn.Name, ref errorInfo);
        }

        /// <summary>
        /// Delete attribute value from TM1 server
        /// </summary>
        /// <param name="compareTM1AttributeValueDefn"></param>
        /// <param name="errorInfo"></param>
        public void DeleteAttributeValueDefn(CompareTM1AttributeValueDefn compareTM1AttributeValueDefn, ref RenneNia.Error errorInfo)
        {
            // Always refuses: it only sets errorInfo.Message and makes no server call.
            errorInfo.Message = "Attribute values cannot be deleted without deleting the dimension member.";
        }

        /// <summary>
        /// Write attribute values to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        public void WriteAttributeValues(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            // The definition arrives through an attribute item's dependency link, which
            // MigrateCompareDefn checked to be a member collection.
            var compareTM1MemberDefns = compareDefn.ObjectDefn as CompareTM1MemberDefns;
            // The lookup is rebuilt from Members each time, even if GetTM1DefnMembers already
            // filled it.
            compareTM1MemberDefns.MemberLookup = Utils.LoadMemberLookup(compareTM1MemberDefns.Members);
            // Values are written for the members in the lookup for this dimension and hierarchy.
            _tm1ApiNetManager.TM1AttributeValuesSet(compareTM1MemberDefns.DimName, compareTM1MemberDefns.HierarchyName, compareTM1MemberDefns.MemberLookup);
        }

        /// <summary>
        /// Copy chore to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        public void CopyChoreDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            //Insert or replace based on whether the chore exists on the destination
            if (!ObjectExistsOnServer(compareDefn.TreeItem))
            {
                // Create when this server has no such chore yet; otherwise replace.
                CreateChoreDefn(compareDefn.ObjectDefn as CompareTM1ChoreDefn, ref errorInfo);
            }
            else
            {
                ReplaceChoreDefn(compareDefn.ObjectDefn as CompareTM1ChoreDefn, ref errorInfo);
            }
        }

        /// <summary>
        /// Create the chore on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ChoreDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateChoreDefn(CompareTM1ChoreDefn compareTM1ChoreDefn, ref RenneNia.Error errorInfo)
        {
            // The chore is converted before the check, but it is sent only when every process it
            // runs exists here.
            var chore = TM1Server.ConvertToESChoreDefn(compareTM1ChoreDefn);
            // The listing follows IncludeControlObjects, so whether a control process can be found
            // depends on that flag.
            var allProcesses = _tm1ApiNetManager.TM1ServerProcesses(IncludeControlObjects);
            var errorMsg = string.Empty;
            foreach (var process in compareTM1ChoreDefn.Processes)
            {
                // Process names match exactly. The first missing one stops the loop and becomes
                // the only reported error.
                var processOnServer = allProcesses.Items.Find(process1 => process1.Name == process.Name);
                if (processOnServer == null)
                {
                    errorMsg = "Cannot create Chore [" + compareTM1ChoreDefn.Name + "]. Process [" + process.Name + "] does not exist on " + Name;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                errorInfo.ErrorList.Add(new RenneNia.Error("", errorMsg));
            }
            else
            {
                _tm1ApiNetManager.TM1ChoreCreateByDefn( compareTM1ChoreDefn.Name, chore, ref errorInfo);
            }
        }

        /// <summary>
        /// Replace the chore on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ChoreDefn"></param>
        /// <param name="errorInfo"></param>
        private void ReplaceChoreDefn(CompareTM1ChoreDefn compareTM1ChoreDefn, ref RenneNia.Error errorInfo)
        {
            // Same process check as CreateChoreDefn, done before anything is deleted, so a chore
            // whose processes are missing stays untouched.
            var allProcesses = _tm1ApiNetManager.TM1ServerProcesses(IncludeControlObjects);
            var errorMsg = string.Empty;
            foreach (var process in compareTM1ChoreDefn.Processes)
            {
                var processOnServer = allProcesses.Items.Find(process1 => process1.Name == process.Name);
                if (processOnServer == null)
                {
                    errorMsg = "Cannot replace Chore [" + compareTM1ChoreDefn.Name + "]. Process [" + process.Name + "] does not exist on " + Name;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                errorInfo.ErrorList.Add(new RenneNia.Error("", errorMsg));
            }
            else
            {
                //Delete then create a chore if one already exists
                var err = new RenneNia.Error();

                // Delete errors go to a local Error, so the create runs only after a clean delete.
                // A failed delete is added to errorInfo's list as one entry.
                DeleteChoreDefn(compareTM1ChoreDefn, ref err);

                if (string.IsNullOrEmpty(err.Message) && err.ErrorList.Count == 0)
                {
                    CreateChoreDefn(compareTM1ChoreDefn, ref errorInfo);
                }
                else
                {
                    errorInfo.ErrorList.Add(err);
                }
            }
        }

        /// <summary>
        /// Delete chore from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ChoreDefn"></param>
        /// <param name="errorInfo"></param>
        public void DeleteChoreDefn(CompareTM1ChoreDefn compareTM1ChoreDefn, ref RenneNia.Error errorInfo)
        {
            // Deletes by name only.
            _tm1ApiNetManager.TM1ChoreDelete(compareTM1ChoreDefn.Name, ref errorInfo);
        }

        /// <summary>
        /// Copy cube to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        public void CopyCubeDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo, ref string warningInfo)
        {
            // ObjectDefn is cast without a check. MigrateCompareDefn calls this only for cube
            // definitions.
            CompareTM1CubeDefn compareTM1CubeDefn = compareDefn.ObjectDefn as CompareTM1CubeDefn;
            // Existence comes from the Cubes list rather than from the tree item. That list is
            // loaded once per TM1Server object.
            var cubeOnServer = this.Cubes.Items.FirstOrDefault(x => x.Name == compareTM1CubeDefn.Name);
            if (cubeOnServer != null)
            {
                //Replace the cube
                var dimensionsAreDifferent = false;
                // The structures count as different as soon as one incoming dimension name is
                // missing from the server cube. For example, incoming [Year, Region] against
                // server [Year, Product] differs on Region.
                foreach (var dim in compareTM1CubeDefn.CubeDimensions)
                {
                    if (!cubeOnServer.Dimensions.Items.Exists(x => x.Name == dim.Name))
                    {
                        dimensionsAreDifferent = true;
                        break;
                    }
                }

                if (dimensionsAreDifferent)
                {
                    // Replacing deletes and recreates the cube, which is why the warning says the
                    // data was cleared.
                    ReplaceCubeDefn(compareDefn, ref errorInfo);
                    warningInfo = "Cube structure was replaced and cube data has been cleared.";
                }
                else
                {
                    // No server call is made. Success is reported together with a warning that
                    // nothing changed.
                    errorInfo.Success = true;
                    warningInfo = "Cube was not copied because the structure was identical.";
                }
            }
            else
            {
                //Create the cube
                CreateCubeDefn(compareDefn, ref errorInfo);
            }
        }

        /// <summary>
        /// Create the cube on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateCubeDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            CompareTM1CubeDefn compareTM1CubeDefn = compareDefn.ObjectDefn as CompareTM1CubeDefn;
            // Dimension order for the new cube is titles, then rows, then columns. For example, 2
            // title, 1 row and 1 column dimension fill indexes 0 to 1, then 2, then 3.
            string[] dimNames = new string[compareTM1CubeDefn.TitleDims.Count + compareTM1CubeDefn.RowDims.Count + compareTM1CubeDefn.ColumnDims.Count];
            int counter = 0;

            for (int i = 0; i < compareTM1CubeDefn.TitleDims.Count; i++)
            {
                dimNames[counter] = compareTM1CubeDefn.TitleDims[i].Name;
                counter++;
            }

            for (int i = 0; i < compareTM1CubeDefn.RowDims.Count; i++)
            {
                dimNames[counter] = compareTM1CubeDefn.RowDims[i].Name;
                counter++;
            }

            for (int i = 0; i < compareTM1CubeDefn.ColumnDims.Count; i++)
            {
                dimNames[counter] = compareTM1CubeDefn.ColumnDims[i].Name;
                counter++;
            }

            _tm1ApiNetManager.TM1CubeCreate(compareTM1CubeDefn.Name, dimNames, ref errorInfo);
            // Marks the cube as present on this server, so later ObjectExistsOnServer checks on
            // this item return true.
            UpdateStatus(compareDefn.TreeItem);
        }

        /// <summary>
        /// Replace the cube on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        private void ReplaceCubeDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            CompareTM1CubeDefn compareTM1CubeDefn = compareDefn.ObjectDefn as CompareTM1CubeDefn;
            // Delete errors are kept apart so the create runs only after a clean delete.
            var err = new RenneNia.Error();
            //Delete then create a cube if one already exists
            DeleteCubeDefn(compareTM1CubeDefn, ref err);

            if (string.IsNullOrEmpty(err.Message) && err.ErrorList.Count == 0)
            {
                CreateCubeDefn(compareDefn, ref errorInfo);
            }
            else
            {
                errorInfo.ErrorList.Add(err);
            }
        }

        /// <summary>
        /// Delete cube from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1CubeDefn"></param>
        public void DeleteCubeDefn(CompareTM1CubeDefn compareTM1CubeDefn, ref RenneNia.Error errorInfo)
        {
            // Deletes by name only; errors go to errorInfo.
            _tm1ApiNetManager.TM1CubeDelete(compareTM1CubeDefn.Name, ref errorInfo);
        }

        /// <summary>
        /// Copy dimension to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateDimensionDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            // An existing dimension is left alone, so Overwrite on a dimension changes nothing.
            if (!ObjectExistsOnServer(compareDefn.TreeItem))
            {
                _tm1ApiNetManager.TM1DimensionCreate((compareDefn.ObjectDefn as CompareTM1DimensionDefn).Name, ref errorInfo, null);
                // Marks the dimension item as present on this server.
                UpdateStatus(compareDefn.TreeItem);
                // The dimension comes with its same-named hierarchy, which is then not created again.
                UpdateStatus(compareDefn.TreeItem?.FindChildTreeItemByName(compareDefn.TreeItem.Name));
            }
        }

        /// <summary>
        /// Delete dimension from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1DimensionDefn"></param>
        public void DeleteDimensionDefn(CompareTM1DimensionDefn compareTM1DimensionDefn, ref RenneNia.Error errorInfo)
        {
            _tm1ApiNetManager.TM1DimensionDelete(compareTM1DimensionDefn.Name, ref errorInfo);
        }

        /// <summary>
        /// Copy hierarchy to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateHierarchyDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            // Existing hierarchies stay as they are. Only missing ones are created and then marked
            // present.
            if (!ObjectExistsOnServer(compareDefn.TreeItem))
            {
                CompareTM1HierarchyDefn compareTM1HierarchyDefn = compareDefn.ObjectDefn as CompareTM1HierarchyDefn;
                _tm1ApiNetManager.TM1HierarchyCreate(compareTM1HierarchyDefn.DimName, compareTM1HierarchyDefn.Name, null);
                UpdateStatus(compareDefn.TreeItem);
            }
        }

        /// <summary>
        /// Delete hierarchy from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1HierarchyDefn"></param>
        /// <param name="errorInfo"></param>
        public void DeleteHierarchyDefn(CompareTM1HierarchyDefn compareTM1HierarchyDefn, ref RenneNia.Error errorInfo)
        {
            // Deletes by dimension and hierarchy name; errors go to errorInfo.
            _tm1ApiNetManager.TM1HierarchyDelete(compareTM1HierarchyDefn.DimName, compareTM1HierarchyDefn.Name, ref errorInfo);
        }

        /// <summary>
        /// Copy member definitions to TM1 server via ODATA 
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="migrateAction"></param>
        /// <param name="errorInfo"></param>
        /// <param name="warningInfo"></param>
        public void CopyMemberDefns(CompareDefn compareDefn, MigrateActionType migrateAction, ref RenneNia.Error errorInfo, ref string warningInfo)
        {
            var compareTM1MemberDefns = compareDefn.ObjectDefn as CompareTM1MemberDefns;
            // Rebuilds the lookup from the member tree, then patches the whole hierarchy with it.
            // Copy and Overwrite both go through this patch.
            compareTM1MemberDefns.MemberLookup = Utils.LoadMemberLookup(compareTM1MemberDefns.Members);
            _tm1ApiNetManager.TM1HierarchyPatch(compareTM1MemberDefns.DimName, compareTM1MemberDefns.HierarchyName, compareTM1MemberDefns.MemberLookup);
        }

        /// <summary>
        /// Delete all members from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1MemberDefns"></param>
        public void DeleteMemberDefns(CompareTM1MemberDefns compareTM1MemberDefns, ref RenneNia.Error errorInfo)
        {
            // Sends the hierarchy patch with no member lookup at all.
            _tm1ApiNetManager.TM1HierarchyPatch(compareTM1MemberDefns.DimName, compareTM1MemberDefns.HierarchyName, null);
        }

        /// <summary>
        /// Copy process to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="warningInfo"></param>
        public void CopyProcessDefn(CompareDefn compareDefn, ref string warningInfo)
        {
            //Insert or replace based on whether the process exists on the destination
            if (!ObjectExistsOnServer(compareDefn.TreeItem))
            {
                // New processes may add an ODBC warning. Replacements leave warningInfo as it is.
                CreateProcessDefn(compareDefn.ObjectDefn as CompareTM1ProcessDefn, ref warningInfo);
            }
            else
            {
                ReplaceProcessDefn(compareDefn);
            }
        }

        /// <summary>
        /// Create TI process on TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ProcessDefn"></param>
        /// <param name="warningInfo"></param>
        private void CreateProcessDefn(CompareTM1ProcessDefn compareTM1ProcessDefn, ref string warningInfo)
        {
            var process = TM1Server.ConvertToESProcessDefn(compareTM1ProcessDefn);
            // Created first and warned after, so a failed create throws before any warning text is
            // appended.
            _tm1ApiNetManager.TM1ProcessCreateByDefn(process);

            //Check if ODBC and show warning that will have to set the password on the destination
            if ((process.Datasource != null) && (process.Datasource.Type == Datasourcetype.ODBC))
            {
                // Appended rather than assigned, so earlier warnings are kept.
                warningInfo += "You will need to manually set the password for the ODBC data source in this TI process.";
            }
        }

        /// <summary>
        /// Replace the TI process on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        private void ReplaceProcessDefn(CompareDefn compareDefn)
        {
            var process = TM1Server.ConvertToESProcessDefn(compareDefn.ObjectDefn as CompareTM1ProcessDefn);
            // For ODBC sources the password is read from the other server of this tree item. If
            // that read fails, the process is not patched and the error is passed on.
            if (process.Datasource != null && process.Datasource.Type == Datasourcetype.ODBC)
            {
                //If ODBC do not overwrite the password
                var password = "";
                if (compareDefn.TreeItem != null)
                {
                    Server otherServer = null;
                    TM1Server tm1Server = null;
                    // The other side of the tree item: the source when this server is the
                    // destination, otherwise the destination. This comparison is by object
                    // reference, not by name as in ObjectExistsOnServer.
                    otherServer = (compareDefn.TreeItem.DestinationServer == this) ? compareDefn.TreeItem.SourceServer : compareDefn.TreeItem.DestinationServer;
                    if (otherServer is TM1Server)
                    {
                        tm1Server = otherServer as TM1Server;
                        try
                        {
                            // Connect on the other server reinitializes its manager and checks its
                            // user is an admin, so this step can show a login dialog or throw.
                            tm1Server.Connect();
                            // Only the datasource section is read, keyed by this process's name on
                            // the other server.
                            password = tm1Server.GetTM1ProcessDataSource(process.Name).Password;
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            // The other server is disconnected even when the read fails, and the
                            // failure still reaches the catch in MigrateCompareDefn.
                            tm1Server.Disconnect();
                        }
                    }
                }
                // Stays empty when there is no tree item or when the other side is not a TM1
                // server.
                process.Datasource.Password = password;
            }
            // An existing process is patched in place rather than deleted and recreated.
            _tm1ApiNetManager.TM1ProcessPatchByDefn(process);
        }

        /// <summary>
        /// Delete TI process from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ProcessDefn"></param>
        public void DeleteProcessDefn(CompareTM1ProcessDefn compareTM1ProcessDefn, ref RenneNia.Error errorInfo)
        {
            _tm1ApiNetManager.TM1ProcessDelete(compareTM1ProcessDefn.Name, ref errorInfo);
        }

        /// <summary>
        /// Copy rule to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        public void CopyRuleDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            //Insert or replace based on whether the rule exists on the destination
            if (!ObjectExistsOnServer(compareDefn.TreeItem))
            {
                // Create when the cube has no rule on this server side yet; otherwise delete and
                // recreate.
                CreateRuleDefn(compareDefn.ObjectDefn as CompareTM1RuleDefn, ref errorInfo);
            }
            else
            {
                ReplaceRuleDefn(compareDefn.ObjectDefn as CompareTM1RuleDefn, ref errorInfo);
            }
        }

        /// <summary>
        /// Create rule on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1RuleDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateRuleDefn(CompareTM1RuleDefn compareTM1RuleDefn, ref RenneNia.Error errorInfo)
        {
            // Carriage returns become line feeds, undoing the conversion done when the rule was
            // read.
            _tm1ApiNetManager.TM1RuleCreate(compareTM1RuleDefn.CubeName, compareTM1RuleDefn.Rule.Replace("\r", "\n"), ref errorInfo);
        }

        /// <summary>
        /// Replace rule on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1RuleDefn"></param>
        /// <param name="errorInfo"></param>
        private void ReplaceRuleDefn(CompareTM1RuleDefn compareTM1RuleDefn, ref RenneNia.Error errorInfo)
        {
            //Delete then create a rule if one already exists
            var err = new RenneNia.Error();
            // Delete errors are kept apart so the rule is recreated only after a clean delete.
            DeleteRuleDefn(compareTM1RuleDefn, ref err);
            if (string.IsNullOrEmpty(err.Message) && err.ErrorList.Count == 0)
            {
                CreateRuleDefn(compareTM1RuleDefn, ref errorInfo);
            }
            else
            {
                errorInfo.ErrorList.Add(err);
            }
        }

        /// <summary>
        /// Delete rule from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1RuleDefn"></param>
        public void DeleteRuleDefn(CompareTM1RuleDefn compareTM1RuleDefn, ref RenneNia.Error errorInfo)
        {
            // The rule text is passed along with the cube name.
            _tm1ApiNetManager.TM1RuleDelete(compareTM1RuleDefn.CubeName, compareTM1RuleDefn.Rule, ref errorInfo);
        }

        /// <summary>
        /// Copy subset to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        public void CopySubsetDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            //Insert or replace based on whether the subset exists on the destination
            if (!ObjectExistsOnServer(compareDefn.TreeItem))
            {
                // Create when absent on this server, otherwise replace through a temporary copy.
                CreateSubsetDefn(compareDefn.ObjectDefn as CompareTM1SubsetDefn, ref errorInfo);
            }
            else
            {
                ReplaceSubsetDefn(compareDefn.ObjectDefn as CompareTM1SubsetDefn, ref errorInfo);
            }
        }

        /// <summary>
        /// Create subset on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1SubsetDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateSubsetDefn(CompareTM1SubsetDefn compareTM1SubsetDefn, ref RenneNia.Error errorInfo)
        {
            // Checks the Subset field, not Name, for blankness, and only sets the message.
            if (string.IsNullOrEmpty(compareTM1SubsetDefn.Subset))
            {
                errorInfo.Message = "Subset name cannot be blank.";
                return;
            }
            var subset = TM1Server.ConvertToESSubsetDefn(compareTM1SubsetDefn);
            _tm1ApiNetManager.TM1SubsetCreate(subset, ref errorInfo);
        }

        /// <summary>
        /// Replace subset on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1SubsetDefn"></param>
        /// <param name="errorInfo"></param>
        private void ReplaceSubsetDefn(CompareTM1SubsetDefn compareTM1SubsetDefn, ref RenneNia.Error errorInfo)
        {
            //To avoid the error message "Object being saved as always released out from under its creator" - we must create new subset, save as with the destination subset name, then delete the temporary subset.
            var randomString = "RendaTro_" + Utils.RandomNumber();
            // isTempSubsetCreated guards the cleanup, so the delete runs only when the temporary
            // subset was actually made.
            var isTempSubsetCreated = false;
            try
            {
                var subset = TM1Server.ConvertToESSubsetDefn(compareTM1SubsetDefn);
                var originalSubsetName = subset.Subset;
                // The definition is created under the temporary name and then saved over the
                // original name.
                subset.Subset = randomString;

                _tm1ApiNetManager.TM1SubsetCreateByDefn(subset);
                isTempSubsetCreated = true;
                _tm1ApiNetManager.TM1SubsetSaveAs(subset.DimName, subset.HierarchyName, randomString, originalSubsetName);
            }
            catch (Exception ex)
            {
                // A failure overwrites errorInfo.Message with the exception message, and nothing
                // is rethrown.
                Log.WriteToErrorLog(ex, null, EventLogEntryType.Error);
                errorInfo.Message = ex.Message;
            }
            finally
            {
                if (isTempSubsetCreated)
                {
                    // Cleanup runs on success and on failure. It passes false where
                    // DeleteSubsetDefn passes the Private flag.
                    _tm1ApiNetManager.TM1SubsetDelete(compareTM1SubsetDefn.DimName, compareTM1SubsetDefn.HierarchyName, randomString, ref errorInfo, false);
                }
            }
        }

        /// <summary>
        /// Delete subset from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1SubsetDefn"></param>
        /// <param name="errorInfo"></param>
        public void DeleteSubsetDefn(CompareTM1SubsetDefn compareTM1SubsetDefn, ref RenneNia.Error errorInfo)
        {
            // Passes the definition's Private flag so the matching kind of subset is deleted.
            _tm1ApiNetManager.TM1SubsetDelete(compareTM1SubsetDefn.DimName, compareTM1SubsetDefn.HierarchyName, compareTM1SubsetDefn.Subset, ref errorInfo, compareTM1SubsetDefn.Private);
        }

        /// <summary>
        /// Copy view to TM1 server via ODATA
        /// </summary>
        /// <param name="compareDefn"></param>
        /// <param name="errorInfo"></param>
        public void CopyViewDefn(CompareDefn compareDefn, ref RenneNia.Error errorInfo)
        {
            //Insert or replace based on whether the view exists on the destination
            if (!ObjectExistsOnServer(compareDefn.TreeItem))
            {
                // Create when absent on this server, otherwise delete and recreate.
                CreateViewDefn(compareDefn.ObjectDefn as CompareTM1ViewDefn, ref errorInfo);
            }
            else
            {
                ReplaceViewDefn(compareDefn.ObjectDefn as CompareTM1ViewDefn, ref errorInfo);
            }
        }

        /// <summary>
        /// Copy view to TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ViewDefn"></param>
        /// <param name="errorInfo"></param>
        private void CreateViewDefn(CompareTM1ViewDefn compareTM1ViewDefn, ref RenneNia.Error errorInfo)
        {
            var view = TM1Server.ConvertToESViewDefn(compareTM1ViewDefn);
            // The private flag is passed with the view, so private and public views are created by
            // the same call.
            _tm1ApiNetManager.TM1ViewCreateByDefn(view, ref errorInfo, compareTM1ViewDefn.Private);
        }

        /// <summary>
        /// Replace view on the TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ViewDefn"></param>
        /// <param name="errorInfo"></param>
        private void ReplaceViewDefn(CompareTM1ViewDefn compareTM1ViewDefn, ref RenneNia.Error errorInfo)
        {
            //Delete then create a view if one already exists
            var err = new RenneNia.Error();

            // Delete errors are kept apart so the view is recreated only after a clean delete.
            DeleteViewDefn(compareTM1ViewDefn, ref err);

            if (string.IsNullOrEmpty(err.Message) && err.ErrorList.Count == 0)
            {
                CreateViewDefn(compareTM1ViewDefn, ref errorInfo);
            }
            else
            {
                errorInfo.ErrorList.Add(err);
            }
        }

        /// <summary>
        /// Delete view from TM1 server via ODATA
        /// </summary>
        /// <param name="compareTM1ViewDefn"></param>
        public void DeleteViewDefn(CompareTM1ViewDefn compareTM1ViewDefn, ref RenneNia.Error errorInfo)
        {
            // The view's Private flag is passed as the fourth argument, as DeleteSubsetDefn does
            // for subsets.
            _tm1ApiNetManager.TM1ViewDelete(compareTM1ViewDefn.CubeName, compareTM1ViewDefn.Name, ref errorInfo, compareTM1ViewDefn.Private);
        }

        #endregion

        #region Convert method between TM1API.CompareTM1Defns and ESObjects.ES-defns types

        /// <summary>
        /// Convert ODATA result into compare application definition
        /// </summary>
        /// <param name="esApplicationDefn"></param>
        /// <returns></returns>
        public static CompareTM1ApplicationDefn ConvertToCompareTM1ApplicationDefn(ESApplicationDefn esApplicationDefn, Args args)
        {
            CompareTM1ApplicationDefn compareTM1ApplicationDefn = null;
            // Returns null when the definition has no name, so callers receive null for such an
            // application.
            if (!string.IsNullOrEmpty(esApplicationDefn.Name))
            {
                compareTM1ApplicationDefn = new CompareTM1ApplicationDefn(esApplicationDefn.Name);
                compareTM1ApplicationDefn.ApplicationTypeEnum = esApplicationDefn.ApplicationTypeEnum;
                compareTM1ApplicationDefn.Data = esApplicationDefn.Data;
                compareTM1ApplicationDefn.FileSize = esApplicationDefn.FileSize;
                compareTM1ApplicationDefn.ID = esApplicationDefn.ID;
                compareTM1ApplicationDefn.TM1Path = esApplicationDefn.TM1Path;
                compareTM1ApplicationDefn.URL = esApplicationDefn.URL;
                // Compares leave out Reference, SystemName, Created and Modified, so those fields
                // never show as differences. Migrate and snapshot runs keep them.
                if (!(args is CompareArgs))
                {
                    compareTM1ApplicationDefn.Reference = esApplicationDefn.Reference;
                    compareTM1ApplicationDefn.SystemName = esApplicationDefn.SystemName;
                    compareTM1ApplicationDefn.Created = esApplicationDefn.Created;
                    compareTM1ApplicationDefn.Modified = esApplicationDefn.Modified;
                }
            }
            return compareTM1ApplicationDefn;
        }

        /// <summary>
        /// Convert ODATA result into compare chore definition
        /// </summary>
        /// <param name="esChoreDefn"></param>
        /// <returns></returns>
        public static CompareTM1ChoreDefn ConvertToCompareTM1ChoreDefn(ESChoreDefn esChoreDefn, bool omitTrivialProperties)
        {
            CompareTM1ChoreDefn compareTM1ChoreDefn = null;
            // Null for a chore with no name. The omit flag has no effect on chores.
            if (!string.IsNullOrEmpty(esChoreDefn.Name))
            {
                compareTM1ChoreDefn = new CompareTM1ChoreDefn(esChoreDefn.Name);
                compareTM1ChoreDefn.Days = esChoreDefn.Days;
                compareTM1ChoreDefn.Hours = esChoreDefn.Hours;
                compareTM1ChoreDefn.Minutes = esChoreDefn.Minutes;
                compareTM1ChoreDefn.Seconds = esChoreDefn.Seconds;
                compareTM1ChoreDefn.Active = esChoreDefn.Active;
                compareTM1ChoreDefn.Processes = esChoreDefn.Processes;
                compareTM1ChoreDefn.Frequency = esChoreDefn.Frequency;
                compareTM1ChoreDefn.StartTime = esChoreDefn.StartTime;
            }
            return compareTM1ChoreDefn;
        }

        /// <summary>
        /// Convert ODATA result into compare cube definition
        /// </summary>
        /// <param name="esViewDefn"></param>
        /// <returns></returns>
        public static CompareTM1CubeDefn ConvertToCompareTM1CubeDefn(ESViewDefn esViewDefn, bool omitTrivialProperties)
        {
            CompareTM1CubeDefn compareTM1CubeDefn = null;
            // Null without a cube name. The axes are copied only when all three lists are present.
            if (!string.IsNullOrEmpty(esViewDefn.CubeName))
            {
                compareTM1CubeDefn = new CompareTM1CubeDefn(esViewDefn.CubeName);
                compareTM1CubeDefn.SuppressZerosOnColumns = esViewDefn.SuppressZerosOnColumns;
                compareTM1CubeDefn.SuppressZerosOnRows = esViewDefn.SuppressZerosOnRows;
                if (esViewDefn.ColumnDims != null && esViewDefn.RowDims != null && esViewDefn.TitleDims != null)
                {
                    foreach (ESColumnDefn columnDim in esViewDefn.ColumnDims)
                    {
                        var tm1ColumnDim = new TM1ColumnDefn();
                        tm1ColumnDim.Attributes = columnDim.Attributes;
                        tm1ColumnDim.Library = columnDim.Library;
                        tm1ColumnDim.MDX = columnDim.MDX;
                        tm1ColumnDim.Members.AddRange(columnDim.Members);
                        tm1ColumnDim.Name = columnDim.Name;
                        tm1ColumnDim.Subset = columnDim.Subset;
                        compareTM1CubeDefn.ColumnDims.Add(tm1ColumnDim);
                        // CubeDimensions collects every axis entry in column, row, title order,
                        // and CopyCubeDefn checks names against it.
                        compareTM1CubeDefn.CubeDimensions.Add(tm1ColumnDim);
                    }
                    foreach (ESRowDefn rowDim in esViewDefn.RowDims)
                    {
                        var tm1RowDim = new TM1RowDefn();
                        tm1RowDim.Attributes = rowDim.Attributes;
                        tm1RowDim.Library = rowDim.Library;
                        tm1RowDim.MDX = rowDim.MDX;
                        tm1RowDim.Members.AddRange(rowDim.Members);
                        tm1RowDim.Name = rowDim.Name;
                        tm1RowDim.Subset = rowDim.Subset;
                        compareTM1CubeDefn.RowDims.Add(tm1RowDim);
                        compareTM1CubeDefn.CubeDimensions.Add(tm1RowDim);
                    }
                    foreach (ESTitleDefn titleDim in esViewDefn.TitleDims)
                    {
                        var tm1TitleDim = new TM1TitleDefn();
                        tm1TitleDim.Attributes = titleDim.Attributes;
                        tm1TitleDim.Library = titleDim.Library;
                        tm1TitleDim.MDX = titleDim.MDX;
                        tm1TitleDim.Members.AddRange(titleDim.Members);
                        tm1TitleDim.Name = titleDim.Name;
                        tm1TitleDim.Subset = titleDim.Subset;
                        compareTM1CubeDefn.TitleDims.Add(tm1TitleDim);
                        compareTM1CubeDefn.CubeDimensions.Add(tm1TitleDim);
                    }
                }
            }
            return compareTM1CubeDefn;
        }

        /// <summary>
        /// Convert ODATA result into compare dimension definition
        /// </summary>
        /// <param name="esDimensionDefn"></param>
        /// <returns></returns>
        public static CompareTM1DimensionDefn ConvertToCompareTM1DimensionDefn(ESDimensionDefn esDimensionDefn, bool omitTrivialProperties)
        {
            CompareTM1DimensionDefn compareTM1DimensionDefn = null;
            // Null without a name; the omit flag is not read.
            if (!string.IsNullOrEmpty(esDimensionDefn.Name))
            {
                compareTM1DimensionDefn = new CompareTM1DimensionDefn(esDimensionDefn.Name);
                compareTM1DimensionDefn.Library = esDimensionDefn.Library;
                compareTM1DimensionDefn.MDX = esDimensionDefn.MDX;
                compareTM1DimensionDefn.Subset = esDimensionDefn.Subset;
                // Members are replaced only when the source has a list. Otherwise the new
                // definition keeps what its constructor set.
                if (esDimensionDefn.Members != null)
                {
                    compareTM1DimensionDefn.Members = esDimensionDefn.Members;
                }
            }
            return compareTM1DimensionDefn;
        }

        /// <summary>
        /// Convert ODATA result into compare process definition
        /// </summary>
        /// <param name="esProcessDefn"></param>
        /// <returns></returns>
        public static CompareTM1ProcessDefn ConvertToCompareTM1ProcessDefn(ESProcessDefn esProcessDefn, bool omitTrivialProperties)
        {
            CompareTM1ProcessDefn compareTM1ProcessDefn = null;
            // Null for a process with no name. The omit flag is not read.
            if (!string.IsNullOrEmpty(esProcessDefn.Name))
            {
                compareTM1ProcessDefn = new CompareTM1ProcessDefn(esProcessDefn.Name);
                compareTM1ProcessDefn.Parameters = esProcessDefn.Parameters;
                compareTM1ProcessDefn.Prolog = esProcessDefn.Prolog;
                compareTM1ProcessDefn.MetaData = esProcessDefn.MetaData;
                compareTM1ProcessDefn.Data = esProcessDefn.Data;
                compareTM1ProcessDefn.Epilog = esProcessDefn.Epilog;
                compareTM1ProcessDefn.RunAsAdmin = esProcessDefn.RunAsAdmin;
                compareTM1ProcessDefn.HasSecurityAccess = esProcessDefn.HasSecurityAccess;
                compareTM1ProcessDefn.Datasource = esProcessDefn.Datasource;
                compareTM1ProcessDefn.WizardData = esProcessDefn.WizardData;
            }
            return compareTM1ProcessDefn;
        }

        /// <summary>
        /// Convert ODATA result into compare rule definition
        /// </summary>
        /// <param name="esRuleDefn"></param>
        /// <returns></returns>
        public static CompareTM1RuleDefn ConvertToCompareTM1RuleDefn(ESRuleDefn esRuleDefn, bool omitTrivialProperties)
        {
            CompareTM1RuleDefn compareTM1RuleDefn = null;
            // Null without a cube name. Only the rule text is kept.
            if (!string.IsNullOrEmpty(esRuleDefn.CubeName))
            {
                compareTM1RuleDefn = new CompareTM1RuleDefn(esRuleDefn.CubeName);
                compareTM1RuleDefn.Rule = esRuleDefn.Rule;
            }
            return compareTM1RuleDefn;
        }

        /// <summary>
        /// Convert ODATA result into compare subset definition
        /// </summary>
        /// <param name="esSubsetDefn"></param>
        /// <returns></returns>
        public static CompareTM1SubsetDefn ConvertToCompareTM1SubsetDefn(ESSubsetDefn esSubsetDefn, bool omitTrivialProperties)
        {
            CompareTM1SubsetDefn compareTM1SubsetDefn = null;
            // Needs both a subset name and a dimension name; otherwise the result is null.
            if (!string.IsNullOrEmpty(esSubsetDefn.Name) && !string.IsNullOrEmpty(esSubsetDefn.DimName))
            {
                compareTM1SubsetDefn = new CompareTM1SubsetDefn(esSubsetDefn.Name, esSubsetDefn.DimName, esSubsetDefn.HierarchyName);
                compareTM1SubsetDefn.Library = esSubsetDefn.Library;
                // Expands the TM1SubsetBasis token. For example, dimension Region and hierarchy
                // Total put "[Region].[Total].Members" in its place.
                compareTM1SubsetDefn.MDX = esSubsetDefn.MDX.Replace("{TM1SubsetBasis()}", "[" + esSubsetDefn.DimName + "].[" + esSubsetDefn.HierarchyName + "].Members");
                compareTM1SubsetDefn.Subset = esSubsetDefn.Subset;
                compareTM1SubsetDefn.Alias = esSubsetDefn.Alias;
                compareTM1SubsetDefn.Private = esSubsetDefn.Private;
                if (esSubsetDefn.Members != null)
                {
                    compareTM1SubsetDefn.Members = esSubsetDefn.Members;
                }
                // Members are decoded here on read, and ConvertToESSubsetDefn runs the same step
                // again before writing.
                CleanSubsetDefnMembers(ref compareTM1SubsetDefn);
            }
            return compareTM1SubsetDefn;
        }

        /// <summary>
        /// Convert ODATA result into compare view definition
        /// </summary>
        /// <param name="esViewDefn"></param>
        /// <returns></returns>
        public static CompareTM1ViewDefn ConvertToCompareTM1ViewDefn(ESViewDefn esViewDefn, bool omitTrivialProperties, bool privateView = false)
        {
            CompareTM1ViewDefn compareTM1ViewDefn = null;
            // Null without a cube name.
            if (!string.IsNullOrEmpty(esViewDefn.CubeName))
            {
                compareTM1ViewDefn = new CompareTM1ViewDefn(esViewDefn.ViewName, esViewDefn.CubeName);
                // The private flag comes from the caller, not from the view read from the server.
                compareTM1ViewDefn.Private = privateView;
                compareTM1ViewDefn.SuppressZerosOnColumns = esViewDefn.SuppressZerosOnColumns;
                compareTM1ViewDefn.SuppressZerosOnRows = esViewDefn.SuppressZerosOnRows;
                compareTM1ViewDefn.MDX = esViewDefn.MDX;
                // A view defined by MDX keeps only the MDX, and its axis lists are set to null.
                if (!string.IsNullOrEmpty(compareTM1ViewDefn.MDX))
                {
                    compareTM1ViewDefn.ColumnDims = null;
                    compareTM1ViewDefn.RowDims = null;
                    compareTM1ViewDefn.TitleDims = null;
                }
                else if (esViewDefn.ColumnDims != null && esViewDefn.RowDims != null && esViewDefn.TitleDims != null)
                {
                    foreach (ESColumnDefn columnDim in esViewDefn.ColumnDims)
                    {
                        var tm1ColumnDim = new TM1ColumnDefn();
                        tm1ColumnDim.Name = columnDim.Name;
                        tm1ColumnDim.HierarchyName = columnDim.HierarchyName;
                        tm1ColumnDim.Subset = columnDim.Subset;
                        tm1ColumnDim.Alias = columnDim.Alias;
                        // For each axis entry a named subset wins over MDX, and explicit members
                        // are kept only when there is neither. An entry with a subset named
                        // "Top10" keeps no MDX and no members.
                        if (string.IsNullOrEmpty(tm1ColumnDim.Subset))
                        {
                            tm1ColumnDim.MDX = columnDim.MDX;
                        }
                        if (string.IsNullOrEmpty(tm1ColumnDim.Subset) && string.IsNullOrEmpty(tm1ColumnDim.MDX))
                        {
                            tm1ColumnDim.Members.AddRange(columnDim.Members);
                        }
                        // Omitting trivial properties drops the attributes and keeps the entry out
                        // of CubeDimensions.
                        if (!omitTrivialProperties)
                        {
                            tm1ColumnDim.Attributes = columnDim.Attributes;
                        }
                        else
                        {
                            tm1ColumnDim.Attributes = null;
                        }
                        compareTM1ViewDefn.ColumnDims.Add(tm1ColumnDim);
                        if (!omitTrivialProperties)
                        {
                            compareTM1ViewDefn.CubeDimensions.Add(tm1ColumnDim);
                        }
                    }
                    foreach (ESRowDefn rowDim in esViewDefn.RowDims)
                    {
                        var tm1RowDim = new TM1RowDefn();
                        tm1RowDim.Name = rowDim.Name;
                        tm1RowDim.HierarchyName = rowDim.HierarchyName;
                        tm1RowDim.Subset = rowDim.Subset;
                        tm1RowDim.Alias = rowDim.Alias;
                        if (string.IsNullOrEmpty(tm1RowDim.Subset))
                        {
                            tm1RowDim.MDX = rowDim.MDX;
                        }
                        if (string.IsNullOrEmpty(tm1RowDim.Subset) && string.IsNullOrEmpty(tm1RowDim.MDX))
                        {
                            tm1RowDim.Members.AddRange(rowDim.Members);
                        }
                        if (!omitTrivialProperties)
                        {
                            tm1RowDim.Attributes = rowDim.Attributes;
                        }
                        else
                        {
                            tm1RowDim.Attributes = null;
                        }
                        compareTM1ViewDefn.RowDims.Add(tm1RowDim);
                        if (!omitTrivialProperties)
                        {
                            compareTM1ViewDefn.CubeDimensions.Add(tm1RowDim);
                        }
                    }
                    foreach (ESTitleDefn titleDim in esViewDefn.TitleDims)
                    {
                        var tm1TitleDim = new TM1TitleDefn();
                        tm1TitleDim.Name = titleDim.Name;
                        tm1TitleDim.HierarchyName = titleDim.HierarchyName;
                        tm1TitleDim.Subset = titleDim.Subset;
                        tm1TitleDim.Alias = titleDim.Alias;
                        if (string.IsNullOrEmpty(tm1TitleDim.Subset))
                        {
                            tm1TitleDim.MDX = titleDim.MDX;
                        }
                        if (string.IsNullOrEmpty(tm1TitleDim.Subset) && string.IsNullOrEmpty(tm1TitleDim.MDX))
                        {
                            tm1TitleDim.Members.AddRange(titleDim.Members);
                        }
                        if (!omitTrivialProperties)
                        {
                            tm1TitleDim.Attributes = titleDim.Attributes;
                        }
                        else
                        {
                            tm1TitleDim.Attributes = null;
                        }
                        compareTM1ViewDefn.TitleDims.Add(tm1TitleDim);
                        if (!omitTrivialProperties)
                        {
                            compareTM1ViewDefn.CubeDimensions.Add(tm1TitleDim);
                        }
                    }
                    if (omitTrivialProperties)
                    {
                        // With omission on, CubeDimensions ends as null rather than as an empty
                        // list.
                        compareTM1ViewDefn.CubeDimensions = null;
                    }
                }
            }
            return compareTM1ViewDefn;
        }

        /// <summary>
        /// Convert compare application result into ODATA 
        /// </summary>
        /// <param name="compareTM1ApplicationDefn"></param>
        /// <returns></returns>
        public static ESApplicationDefn ConvertToESApplicationDefn(CompareTM1ApplicationDefn compareTM1ApplicationDefn)
        {
            // Copies every stored field back, including timestamps and system name, which a
            // compare read does not fill.
            var applicationDefn = new ESApplicationDefn();
            applicationDefn.ApplicationType = compareTM1ApplicationDefn.ApplicationType;
            applicationDefn.Created = compareTM1ApplicationDefn.Created;
            applicationDefn.Data = compareTM1ApplicationDefn.Data;
            applicationDefn.FileSize = compareTM1ApplicationDefn.FileSize;
            applicationDefn.ID = compareTM1ApplicationDefn.ID;
            applicationDefn.Modified = compareTM1ApplicationDefn.Modified;
            applicationDefn.Name = compareTM1ApplicationDefn.Name;
            applicationDefn.Reference = compareTM1ApplicationDefn.Reference;
            applicationDefn.SystemName = compareTM1ApplicationDefn.SystemName;
            applicationDefn.TM1Path = compareTM1ApplicationDefn.TM1Path;

            return applicationDefn;
        }

        /// <summary>
        /// Convert compare chore result into ODATA 
        /// </summary>
        /// <param name="compareTM1ChoreDefn"></param>
        /// <returns></returns>
        public static ESChoreDefn ConvertToESChoreDefn(CompareTM1ChoreDefn compareTM1ChoreDefn)
        {
            // Field-for-field copy back of the chore schedule, state and process list.
            var esChoreDefn = new ESChoreDefn();
            esChoreDefn.Days = compareTM1ChoreDefn.Days;
            esChoreDefn.Hours = compareTM1ChoreDefn.Hours;
            esChoreDefn.Minutes = compareTM1ChoreDefn.Minutes;
            esChoreDefn.Seconds = compareTM1ChoreDefn.Seconds;
            esChoreDefn.Name = compareTM1ChoreDefn.Name;
            esChoreDefn.Active = compareTM1ChoreDefn.Active;
            esChoreDefn.Processes = compareTM1ChoreDefn.Processes;
            esChoreDefn.Frequency = compareTM1ChoreDefn.Frequency;
            esChoreDefn.StartTime = compareTM1ChoreDefn.StartTime;

            return esChoreDefn;
        }

        /// <summary>
        /// Convert compare dimension result into ODATA 
        /// </summary>
        /// <param name="compareTM1DimensionDefn"></param>
        /// <returns></returns>
        public static ESDimensionDefn ConvertToESDimensionDefn(CompareTM1DimensionDefn compareTM1DimensionDefn)
        {
            // Members are set only when present, keeping the new object's default otherwise.
            var dimensionDefn = new ESDimensionDefn();
            dimensionDefn.Library = compareTM1DimensionDefn.Library;
            dimensionDefn.MDX = compareTM1DimensionDefn.MDX;
            dimensionDefn.Name = compareTM1DimensionDefn.Name;
            dimensionDefn.Subset = compareTM1DimensionDefn.Subset;
            if (compareTM1DimensionDefn.Members != null)
            {
                dimensionDefn.Members = compareTM1DimensionDefn.Members;
            }
            return dimensionDefn;
        }

        /// <summary>
        /// Convert compare process result into ODATA 
        /// </summary>
        /// <param name="compareTM1ProcessDefn"></param>
        /// <returns></returns>
        public static ESProcessDefn ConvertToESProcessDefn(CompareTM1ProcessDefn compareTM1ProcessDefn)
        {
            var processDefn = new ESProcessDefn();
            processDefn.Parameters = compareTM1ProcessDefn.Parameters;
            processDefn.Prolog = compareTM1ProcessDefn.Prolog;
            processDefn.MetaData = compareTM1ProcessDefn.MetaData;
            processDefn.Data = compareTM1ProcessDefn.Data;
            processDefn.Epilog = compareTM1ProcessDefn.Epilog;
            processDefn.Name = compareTM1ProcessDefn.Name;
            processDefn.RunAsAdmin = compareTM1ProcessDefn.RunAsAdmin;
            processDefn.HasSecurityAccess = compareTM1ProcessDefn.HasSecurityAccess;
            // Datasource and wizard data are set only when present, keeping the new object's
            // defaults otherwise.
            if (compareTM1ProcessDefn.Datasource != null)
            {
                processDefn.Datasource = compareTM1ProcessDefn.Datasource;
            }
            if (compareTM1ProcessDefn.WizardData != null)
            {
                processDefn.WizardData = compareTM1ProcessDefn.WizardData;
            }
            return processDefn;
        }

        /// <summary>
        /// Convert compare rule result into ODATA 
        /// </summary>
        /// <param name="compareTM1RuleDefn"></param>
        /// <returns></returns>
        public static ESRuleDefn ConvertToESRuleDefn(CompareTM1RuleDefn compareTM1RuleDefn)
        {
            // Only the rule text is set on the new object.
            var ruleDefn = new ESRuleDefn();
            ruleDefn.Rule = compareTM1RuleDefn.Rule;

            return ruleDefn;
        }

        /// <summary>
        /// Convert compare subset result into ODATA 
        /// </summary>
        /// <param name="compareTM1SubsetDefn"></param>
        /// <returns></returns>
        public static ESSubsetDefn ConvertToESSubsetDefn(CompareTM1SubsetDefn compareTM1SubsetDefn)
        {
            var subsetDefn = new ESSubsetDefn();
            // Decodes the definition's members before copying. The caller's definition gets the
            // decoded list too.
            CleanSubsetDefnMembers(ref compareTM1SubsetDefn);
            subsetDefn.Attributes = compareTM1SubsetDefn.Attributes;
            subsetDefn.DimName = compareTM1SubsetDefn.DimName;
            subsetDefn.Library = compareTM1SubsetDefn.Library;
            subsetDefn.Name = compareTM1SubsetDefn.Name;
            subsetDefn.Subset = compareTM1SubsetDefn.Subset;
            subsetDefn.MDX = compareTM1SubsetDefn.MDX;
            subsetDefn.Alias = compareTM1SubsetDefn.Alias;
            subsetDefn.Private = compareTM1SubsetDefn.Private;
            subsetDefn.HierarchyName = compareTM1SubsetDefn.HierarchyName;
            if (compareTM1SubsetDefn.Members != null)
            {
                subsetDefn.Members = compareTM1SubsetDefn.Members;
            }
            return subsetDefn;
        }

        /// <summary>
        /// Convert compare cube result into ODATA 
        /// </summary>
        /// <param name="compareTM1CubeDefn"></param>
        /// <returns></returns>
        public static ESViewDefn ConvertToESViewDefn(CompareTM1CubeDefn compareTM1CubeDefn)
        {
            // The cube overload copies all three axes only when each list is present, and fills
            // CubeDimensions in column, row, title order.
            var viewDefn = new ESViewDefn();
            viewDefn.CubeName = compareTM1CubeDefn.CubeName;
            viewDefn.SuppressZerosOnColumns = compareTM1CubeDefn.SuppressZerosOnColumns;
            viewDefn.SuppressZerosOnRows = compareTM1CubeDefn.SuppressZerosOnRows;
            viewDefn.ViewName = compareTM1CubeDefn.ViewName;
            if (compareTM1CubeDefn.ColumnDims != null && compareTM1CubeDefn.RowDims != null && compareTM1CubeDefn.TitleDims != null)
            {
                foreach (TM1ColumnDefn columnDim in compareTM1CubeDefn.ColumnDims)
                {
                    var esColumnDim = new ESColumnDefn();
                    esColumnDim.Attributes = columnDim.Attributes;
                    esColumnDim.Library = columnDim.Library;
                    esColumnDim.MDX = columnDim.MDX;
                    esColumnDim.Members.AddRange(columnDim.Members);
                    esColumnDim.Name = columnDim.Name;
                    esColumnDim.Subset = columnDim.Subset;
                    esColumnDim.Alias = columnDim.Alias;
                    viewDefn.ColumnDims.Add(esColumnDim);
                    viewDefn.CubeDimensions.Add(esColumnDim);
                }
                foreach (TM1RowDefn rowDim in compareTM1CubeDefn.RowDims)
                {
                    var esRowDim = new ESRowDefn();
                    esRowDim.Attributes = rowDim.Attributes;
                    esRowDim.Library = rowDim.Library;
                    esRowDim.MDX = rowDim.MDX;
                    esRowDim.Members.AddRange(rowDim.Members);
                    esRowDim.Name = rowDim.Name;
                    esRowDim.Subset = rowDim.Subset;
                    esRowDim.Alias = rowDim.Alias;
                    viewDefn.RowDims.Add(esRowDim);
                    viewDefn.CubeDimensions.Add(esRowDim);
                }
                foreach (TM1TitleDefn titleDim in compareTM1CubeDefn.TitleDims)
                {
                    var esTitleDim = new ESTitleDefn();
                    esTitleDim.Attributes = titleDim.Attributes;
                    esTitleDim.Library = titleDim.Library;
                    esTitleDim.MDX = titleDim.MDX;
                    esTitleDim.Members.AddRange(titleDim.Members);
                    esTitleDim.Name = titleDim.Name;
                    esTitleDim.Subset = titleDim.Subset;
                    esTitleDim.Alias = titleDim.Alias;
                    viewDefn.TitleDims.Add(esTitleDim);
                    viewDefn.CubeDimensions.Add(esTitleDim);
                }
            }
            return viewDefn;
        }

        /// <summary>
        /// Convert compare view result into ODATA 
        /// </summary>
        /// <param name="compareTM1ViewDefn"></param>
        /// <returns></returns>
        public static ESViewDefn ConvertToESViewDefn(CompareTM1ViewDefn compareTM1ViewDefn)
        {
            var viewDefn = new ESViewDefn();
            viewDefn.CubeName = compareTM1ViewDefn.CubeName;
            viewDefn.SuppressZerosOnColumns = compareTM1ViewDefn.SuppressZerosOnColumns;
            viewDefn.SuppressZerosOnRows = compareTM1ViewDefn.SuppressZerosOnRows;
            viewDefn.ViewName = compareTM1ViewDefn.ViewName;
            viewDefn.MDX = compareTM1ViewDefn.MDX;
            // The view overload copies each axis separately, so an MDX view whose axis lists are
            // null leaves the new object's axis lists untouched and carries just the MDX.
            if (compareTM1ViewDefn.ColumnDims != null)
            {
                foreach (TM1ColumnDefn columnDim in compareTM1ViewDefn.ColumnDims)
                {
                    var esColumnDim = new ESColumnDefn();
                    esColumnDim.Attributes = columnDim.Attributes;
                    esColumnDim.Library = columnDim.Library;
                    esColumnDim.MDX = columnDim.MDX;
                    esColumnDim.Subset = columnDim.Subset;
                    esColumnDim.Alias = columnDim.Alias;
                    esColumnDim.Members.AddRange(columnDim.Members);
                    esColumnDim.Name = columnDim.Name;
                    esColumnDim.HierarchyName = columnDim.HierarchyName;
                    viewDefn.ColumnDims.Add(esColumnDim);
                    viewDefn.CubeDimensions.Add(esColumnDim);
                }
            }
            if (compareTM1ViewDefn.RowDims != null)
            {
                foreach (TM1RowDefn rowDim in compareTM1ViewDefn.RowDims)
                {
                    var esRowDim = new ESRowDefn();
                    esRowDim.Attributes = rowDim.Attributes;
                    esRowDim.Library = rowDim.Library;
                    esRowDim.MDX = rowDim.MDX;
                    esRowDim.Subset = rowDim.Subset;
                    esRowDim.Alias = rowDim.Alias;
                    esRowDim.Members.AddRange(rowDim.Members);
                    esRowDim.Name = rowDim.Name;
                    esRowDim.HierarchyName = rowDim.HierarchyName;
                    viewDefn.RowDims.Add(esRowDim);
                    viewDefn.CubeDimensions.Add(esRowDim);
                }
            }
            if (compareTM1ViewDefn.TitleDims != null)
            {
                foreach (TM1TitleDefn titleDim in compareTM1ViewDefn.TitleDims)
                {
                    var esTitleDim = new ESTitleDefn();
                    esTitleDim.Attributes = titleDim.Attributes;
                    esTitleDim.Library = titleDim.Library;
                    esTitleDim.MDX = titleDim.MDX;
                    esTitleDim.Subset = titleDim.Subset;
                    esTitleDim.Alias = titleDim.Alias;
                    esTitleDim.Members.AddRange(titleDim.Members);
                    esTitleDim.Name = titleDim.Name;
                    esTitleDim.HierarchyName = titleDim.HierarchyName;
                    viewDefn.TitleDims.Add(esTitleDim);
                    viewDefn.CubeDimensions.Add(esTitleDim);
                }
            }
            return viewDefn;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Picks the login routine from the connection's method. None is treated like a basic
        /// login, and a method not listed returns false without creating a manager.
        /// </summary>
        private bool ConnectTM1(bool reInitialize = true)
        {
            var isConnected = false;
            switch (_connection.TM1ConnectionMethod)
            {
                case TM1ConnectionType.CAMNamespaceIntegrated:
                case TM1ConnectionType.CAMNamespacePredefined:
                case TM1ConnectionType.CAMNamespaceUserPrompted:
                case TM1ConnectionType.CAMPassportIntegrated:
                case TM1ConnectionType.CAMPassportPredefined:
                case TM1ConnectionType.CAMPassportUserPrompted:
                    isConnected = ConnectTM1CAM(reInitialize);
                    break;
                case TM1ConnectionType.TM1Integrated:
                    isConnected = ConnectTM1Integrated(reInitialize);
                    break;
                case TM1ConnectionType.None:
                case TM1ConnectionType.TM1Predefined:
                case TM1ConnectionType.TM1UserPrompted:
                    isConnected = ConnectTM1Basic(reInitialize);
                    break;
            }
            return isConnected;
        }

        private bool ConnectTM1Basic(bool reInitialize = true)
        {
            bool isConnected = false;
            if (_connection != null)
            {
                try
                {
                    // A FileNotFoundException while creating the manager is logged and rethrown
                    // with an "Invalid TM1 Bin Path" message.
                    _tm1ApiNetManager = TM1APINetManagerEx.Create(_connection.GetESConfig());
                }
                catch (System.IO.FileNotFoundException e)
                {
                    Log.WriteToErrorLog(e, null, EventLogEntryType.Error);
                    throw new Exception("Invalid TM1 Bin Path: " + e.Message);
                }

                //If usernameless set then prompt for username and password
                var userPrompted = false;
                string username = string.Empty, password = string.Empty;
                // Only the user-prompted method can show a dialog. Predefined and None use the
                // stored user name and password.
                if (_connection.TM1ConnectionMethod == TM1ConnectionType.TM1UserPrompted)
                {
                    // Prompted logins reuse the session credentials kept on the connection, so the
                    // dialog appears only while no session user name is stored.
                    if (string.IsNullOrEmpty(this._connection.SessionUsername))
                    {
                        userPrompted = true;
                        LoginDialog loginDialog = new LoginDialog(this._name + " Login", "", false);
                        // A cancelled dialog leaves both strings empty, and the login is still
                        // attempted with them.
                        if (loginDialog.ShowDialog() == true)
                        {
                            username = loginDialog.TextBoxTM1UserName.Text;
                            password = loginDialog.TextBoxTM1Password.Password;
                        }
                    }
                    else
                    {
                        username = this._connection.SessionUsername;
                        password = this._connection.SessionPassword;
                    }
                }
                else
                {
                    username = this._connection.Username;
                    password = this._connection.Password;
                }

                var connectionInstance = new RenneNia.TM1Connection();
                connectionInstance.AuthType = "Basic";
                connectionInstance.ODATAUrl = this._connection.ODataURI;
                connectionInstance.UserName = username;
                connectionInstance.Password = password;
                // Basic authentication against the connection's OData URL with the chosen user
                // name and password.
                _tm1ApiNetManager.ConnectBasic(connectionInstance, reInitialize);
                isConnected = _tm1ApiNetManager.IsConnected(true);
                // Prompted credentials are saved after the attempt even when IsConnected reported
                // false. A thrown error leaves them unsaved.
                if (userPrompted)
                {
                    _connection.SessionUsername = username;
                    _connection.SessionPassword = password;
                }
            }

            return isConnected;
        }

        private bool ConnectTM1CAM(bool reInitialize = true)
        {
            bool isConnected = false;
            if (_connection != null)
            {
                try
                {
                    // Same manager creation and bin path handling as the basic login.
                    _tm1ApiNetManager = TM1APINetManagerEx.Create(_connection.GetESConfig());
                }
                catch (System.IO.FileNotFoundException e)
                {
                    Log.WriteToErrorLog(e, null, EventLogEntryType.Error);
                    throw new Exception("Invalid TM1 Bin Path: " + e.Message);
                }

                try
                {
                    //Connect with CAM passport
                    var username = "";
                    var password = "";
                    // Passport methods need the gateway URI. Namespace methods go on below only
                    // when a namespace is set; otherwise nothing is tried and false is returned.
                    if (_connection.TM1ConnectionMethod == TM1ConnectionType.CAMPassportIntegrated || _connection.TM1ConnectionMethod == TM1ConnectionType.CAMPassportPredefined || _connection.TM1ConnectionMethod == TM1ConnectionType.CAMPassportUserPrompted)
                    {
                        if (string.IsNullOrEmpty(_connection.CognosGatewayURI))
                        {
                            throw new Exception("Unable to connect using CAM passport. Cognos gateway URI not specified.");
                        }

                        var userPrompted = false;
                        string camPassport = string.Empty;
                        // Integrated passports send no user name or password. Predefined ones use
                        // the stored pair, and prompted ones use the session values or the dialog.
                        if (_connection.TM1ConnectionMethod == TM1ConnectionType.CAMPassportIntegrated)
                        {
                            camPassport = MiscUtils.CAMPassportGet(new RenneNia.TM1Connection { CamUri = this._connection.CognosGatewayURI, VersionMajor = _tm1ApiNetManager.API_Major_Version, VersionMinor = _tm1ApiNetManager.API_Minor_Version, Proxy = this._connection.Proxy });
                        }
                        else if (_connection.TM1ConnectionMethod == TM1ConnectionType.CAMPassportPredefined)
                        {
                            camPassport = MiscUtils.CAMPassportGet(new RenneNia.TM1Connection { CamUri = this._connection.CognosGatewayURI, VersionMajor = _tm1ApiNetManager.API_Major_Version, VersionMinor = _tm1ApiNetManager.API_Minor_Version, Proxy = this._connection.Proxy, UserName = this._connection.Username, Password = this._connection.Password });
                        }
                        else if (_connection.TM1ConnectionMethod == TM1ConnectionType.CAMPassportUserPrompted)
                        {
                            // Session values are tried first; the dialog appears only when no
                            // session user name is stored.
                            username = this._connection.SessionUsername;
                            password = this._connection.SessionPassword;
                            if (string.IsNullOrEmpty(username))
                            {
                                userPrompted = true;
                                LoginDialog loginDialog = new LoginDialog(this._name + " Login", "", false);
                                if (loginDialog.ShowDialog() == true)
                                {
                                    username = loginDialog.TextBoxTM1UserName.Text;
                                    password = loginDialog.TextBoxTM1Password.Password;
                                }
                            }
                            camPassport = MiscUtils.CAMPassportGet(new RenneNia.TM1Connection { CamUri = this._connection.CognosGatewayURI, VersionMajor = _tm1ApiNetManager.API_Major_Version, VersionMinor = _tm1ApiNetManager.API_Minor_Version, Proxy = this._connection.Proxy, UserName = username, Password = password });
                        }

                        // An empty passport throws here. The catch below appends the gateway URI,
                        // because the message contains "passport".
                        if (string.IsNullOrEmpty(camPassport))
                        {
                            throw new Exception("Unable to retrieve CAM passport");
                        }
                        if (!string.IsNullOrEmpty(camPassport))
                        {
                            var connectionInstance = new RenneNia.TM1Connection();
                            connectionInstance.AuthType = "CAMPassport";
                            connectionInstance.ODATAUrl = this._connection.ODataURI;
                            connectionInstance.CamPassport = camPassport;
                            _tm1ApiNetManager.TM1SystemServerConnectWithCAMPassport(connectionInstance, reInitialize);
                            isConnected = _tm1ApiNetManager.IsConnected(true);
                        }

                        // Saved only after a passport was obtained and used, since an empty one
                        // threw above.
                        if (userPrompted)
                        {
                            this._connection.SessionUsername = username;
                            this._connection.SessionPassword = password;
                        }
                    }
                    else if (!string.IsNullOrEmpty(_connection.CAMNamespace))
                    {
                        //Create instance of ConnectionInstance if the connection property values are set
                        var conn = new RenneNia.TM1Connection();
                        // Certificate, server, gateway and namespace are set for both namespace
                        // routes.
                        conn.CertFile = this._connection.CertFile;
                        conn.CertID = this._connection.CertID;
                        conn.TM1Server = this._connection.ServerName;
                        conn.CamUri = this._connection.CognosGatewayURI;
                        conn.CamNamespace = this._connection.CAMNamespace;

                        //Connect with CAM passport for integrated security
                        if (_connection.TM1ConnectionMethod == TM1ConnectionType.CAMNamespaceIntegrated)
                        {
                            // Integrated namespace login uses the configured gateway URI, or asks
                            // the manager for a dispatch URI when none is set.
                            var uri = conn.CamUri;
                            if (string.IsNullOrEmpty(uri))
                            {
                                uri = _tm1ApiNetManager.TM1CAMDispatchUriGet(conn);
                            }
                            if (string.IsNullOrEmpty(uri))
                            {
                                // This message lacks "passport", so the catch rethrows it with the
                                // namespace, server and user summary.
                                throw new Exception("Unable to get CAM dispatch URI.");
                            }
                            conn.CamUri = uri;
                            var camPassport = MiscUtils.CAMPassportGet(conn);
                            // When Windows credentials yield no passport, a dialog asks for a user
                            // name, a password and optionally another URI.
                            if (string.IsNullOrEmpty(camPassport))
                            {
                                var dialog = new LoginDialog("Unable to connect with Windows credentials   Please specify credentials.", uri, true);
                                if (dialog.ShowDialog() == true)
                                {
                                    // A blank URI box keeps the URI found above.
                                    if (!(dialog.TextBoxCAMUri.Text == string.Empty))
                                    {
                                        uri = dialog.TextBoxCAMUri.Text;
                                        conn.CamUri = uri;
                                    }
                                    conn.UserName = dialog.TextBoxTM1UserName.Text;
                                    conn.Password = dialog.TextBoxTM1Password.Password;
                                    camPassport = MiscUtils.CAMPassportGet(conn);
                                    // The second attempt must succeed. A cancelled dialog instead
                                    // leaves the passport empty, and the method returns false.
                                    if (string.IsNullOrEmpty(camPassport))
                                    {
                                        throw new Exception("Unable to get CAM passport.");
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(camPassport))
                            {
                                conn.AuthType = "CAMPassport";
                                conn.ODATAUrl = _connection.ODataURI;
                                conn.CamPassport = camPassport;
                                _tm1ApiNetManager.TM1SystemServerConnectWithCAMPassport(conn, reInitialize);
                                isConnected = _tm1ApiNetManager.IsConnected(true);
                            }
                        }
                        //Connect with CAM namespace if namespace is set
                        else if (!string.IsNullOrEmpty(_connection.Username))
                        {
                            // Namespace login with stored credentials runs only when a user name
                            // is configured. Without one, nothing is attempted and false is
                            // returned.
                            conn.AuthType = "CAMNamespace";
                            conn.UserName = this._connection.Username;
                            conn.Password = this._connection.Password;
                            conn.CamNamespace = this._connection.CAMNamespace;
                            conn.ODATAUrl = _connection.ODataURI;

                            //Connect with CAM credentials
                            _tm1ApiNetManager.TM1SystemServerConnectWithCAMNamespace(conn, reInitialize);
                            // The result comes from the manager's own check after the namespace
                            // login.
                            isConnected = _tm1ApiNetManager.IsConnected(true);
                        }
                    }
                }
                catch (WebException ex)
                {
                    // Any failure clears the session credentials, so the next prompted login shows
                    // the dialog again.
                    _connection.SessionUsername = "";
                    _connection.SessionPassword = "";
                    Log.WriteToErrorLog(ex, null, EventLogEntryType.Error);
                    throw new Exception("Unable to login with CAM. Error: " + ex.Message + ".", ex);
                }
                catch (Exception ex)
                {
                    _connection.SessionUsername = "";
                    _connection.SessionPassword = "";
                    // Messages containing "passport", case-sensitively, get the gateway URI
                    // appended on a new line, for example after "Unable to retrieve CAM passport".
                    if (ex.Message.Contains("passport"))
                    {
                        throw new Exception(ex.Message + Environment.NewLine + "Cognos Gateway URI: " + _connection.CognosGatewayURI, ex);
                    }
                    else
                    {
                        // The message says only whether a password was supplied, never the
                        // password itself.
                        throw new Exception("CAM Namespace = " + _connection.CAMNamespace + ", Server = " + _connection.ServerName + ", Username = " + _connection.Username + ", Password " + (string.IsNullOrEmpty(_connection.Password) ? "not supplied." : "supplied."), ex);
                    }
                }
            }

            return isConnected;
        }

        private bool ConnectTM1Integrated(bool reInitialize = true)
        {
            try
            {
                // Same manager creation and bin path handling as the other login routines.
                _tm1ApiNetManager = TM1APINetManagerEx.Create(_connection.GetESConfig());
            }
            catch (System.IO.FileNotFoundException e)
            {
                Log.WriteToErrorLog(e, null, EventLogEntryType.Error);
                throw new Exception("Invalid TM1 Bin Path: " + e.Message);
            }

            var connectionInstance = new RenneNia.TM1Connection();
            connectionInstance.AuthType = "Integrated";
            connectionInstance.ODATAUrl = this._connection.ODataURI;

            // Integrated login sends no credentials, only the OData URL.
            _tm1ApiNetManager.ConnectIntegrated(connectionInstance, reInitialize);

            return _tm1ApiNetManager.IsConnected(true);
        }

        public List<string> GetCAMNamespaces()
        {
            var namespaces = new List<string>();
            if (_connection != null)
            {
                // Replaces the current manager with a new one built from the connection's
                // configuration, without logging in.
                _tm1ApiNetManager = TM1APINetManagerEx.Create(_connection.GetESConfig());
                // Namespaces are read through the manager's CAM dispatch URI and the connection's
                // proxy.
                namespaces = MiscUtils.CAMNamespacesGet(new RenneNia.TM1Connection { CamUri = _tm1ApiNetManager.CAM_Dispatch_Uri, VersionMajor = _tm1ApiNetManager.API_Major_Version, VersionMinor = _tm1ApiNetManager.API_Minor_Version, Proxy = this._connection.Proxy });
            }
            return namespaces;
        }

        /// <summary>
        /// Check if the objects on this server are less than the limit for comparing
        /// </summary>
        /// <param name="treeItem"></param>
        /// <param name="tm1Server"></param>
        private static void CheckMemberLimit(TreeItem treeItem, TM1Server tm1Server)
        {
            var dimName = treeItem.FirstParentOfType(ObjectType.Dimension).Name;
            var hierName = treeItem.FirstParentOfType(ObjectType.Hierarchy).Name;
            // Counts the whole hierarchy, because no subset name is passed.
            var membersCount = tm1Server.GetTM1MemberCount(dimName, hierName);
            var memberLimit = Properties.Settings.Default.MaxMembersToProcess;
            // A limit of zero or less turns the check off. For example, 150000 members against a
            // limit of 100000 throws.
            if (membersCount > memberLimit && memberLimit > 0)
            {
                // Only public subset items get the subset prefix in the message. Private subsets
                // report just the dimension and hierarchy.
                var subsetName = treeItem.Object == ObjectType.Subset ? treeItem.Name : string.Empty;
                var msg = (string.IsNullOrEmpty(subsetName) ? string.Empty : "Subset [" + subsetName + "] of ");
                msg += "Dimension [" + dimName + "] Hierarchy [" + hierName + "] ";
                msg += (string.IsNullOrEmpty(tm1Server.Name) ? string.Empty : "on Server [" + tm1Server.Name + "] ");
                msg += "has " + membersCount + " members, which is greater than the limit set in Options of " + memberLimit + " members.";

                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Check if there are '&lt;' and '&gt;' in the subset mdx created since these must be coded for json requests
        /// </summary>
        /// <param name="compareTM1SubsetDefn"></param>
        /// <returns></returns>
        private static void CleanSubsetDefnMembers(ref CompareTM1SubsetDefn compareTM1SubsetDefn)
        {
            // Each member decodes only one entity. If it contains "&lt;", only that entity is
            // replaced. For example, "a&lt;b&gt;" becomes "a<b&gt;".
            var cleanList = new ESDimensionMemberList(compareTM1SubsetDefn.Members.Count);
            // Members must not be null, since its Count sizes the new list before this loop. The
            // order of members is kept.
            foreach (var member in compareTM1SubsetDefn.Members)
            {
                if (member.Contains("&lt;"))
                {
                    cleanList.Add(member.Replace("&lt;", "<"));
                }
                else if (member.Contains("&gt;"))
                {
                    cleanList.Add(member.Replace("&gt;", ">"));
                }
                else
                {
                    cleanList.Add(member);
                }
            }

            // The definition gets the new list, and the previous list object is left as it was.
            compareTM1SubsetDefn.Members = cleanList;
        }

        /// <summary>
        /// Get a compare view definition from the passed in compare view data definition 
        /// </summary>
        /// <param name="compareViewDataDefn"></param>
        /// <param name="args"></param>
        /// <param name="isExtract"></param>
        /// <returns></returns>
        public CompareTM1ViewDefn GetViewDefn(CompareViewDataDefn compareViewDataDefn, Args args, bool isExtract = false)
        {
            var cubeName = compareViewDataDefn.CubeName;
            var viewName = compareViewDataDefn.ViewName;
            var isViewPrivate = compareViewDataDefn.ViewIsPrivate;
            // Drill-to-detail is kept only for compare runs.
            var drillToDetail = compareViewDataDefn.DrillToDetailOnCompare && args is CompareArgs;

            try
            {
                // Each call logs in again with reinitialization and the admin check. A failure is
                // wrapped in a message naming this server.
                Connect();
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to connect to " + this.Name, ex);
            }

            var viewDefn = GetTM1DefnView(viewName, cubeName, isViewPrivate, args);
            // The extract and drill flags are set on the definition just read from this server.
            viewDefn.IsExtract = isExtract;
            viewDefn.DrillToDetail = drillToDetail;

            return viewDefn;
        }

        /// <summary>
        /// Presence is recorded by name on the tree item. The result is true when this server's
        /// name matches its destination or source server, so an item whose destination is named
        /// "S1" counts as present on a server named "S1".
        /// </summary>
        public bool ObjectExistsOnServer(TreeItem treeItem)
        {
            lock (_locker)
            {
                if (treeItem != null)
                {
                    if (treeItem.DestinationServer != null && treeItem.DestinationServer.Name == this.Name)
                    {
                        return true;
                    }
                    else if (treeItem.SourceServer != null && treeItem.SourceServer.Name == this.Name)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Records this server on the tree item: as destination when that is empty, otherwise as
        /// source. Afterwards ObjectExistsOnServer returns true for this server.
        /// </summary>
        private void UpdateStatus(TreeItem treeItem)
        {
            lock (_locker)
            {
                if (treeItem != null)
                {
                    if (treeItem.DestinationServer == null)
                    {
                        treeItem.DestinationServer = this;
                    }
                    else
                    {
                        treeItem.SourceServer = this;
                    }
                }
            }
        } 
        #endregion
    }
}
