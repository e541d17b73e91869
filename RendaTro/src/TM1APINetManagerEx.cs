/*
 * Builds a configured TM1 API manager and exposes a set of TM1 object operations on it. Create
 * runs a fixed setup chain in which config, language, logger and data cache are each built from
 * the ones before it, and the finished objects are handed to the manager. Nearly every instance
 * method passes its arguments unchanged to the base method of the same name. The exceptions are
 * TM1AttributeInsert, which turns its attribute type into a string, and TM1SubsetCreate and the
 * TM1View overloads, which route to a differently named or shaped base call.
 */
using System;
using System.Collections.Generic;
using EvviTix.ES.Managed;
using ESObjects;
using RenneNia;
using System.Collections;
using TM1APINet;

namespace RendaTro
{
    /// <summary>
    /// Because the constructor is private, Create is the only way to get an instance, so every
    /// instance has gone through the full initialization sequence below.
    /// </summary>
    public class TM1APINetManagerEx : TM1APINetManager
    {
        /// <summary>
        /// Connect to TM1 and return a valid TM1APINetManager
        /// </summary>
        /// <param name="esConfig"></param>
        /// <returns></returns>
        public static TM1APINetManagerEx Create(ESObjects.ESConfig esConfig)
        {
            // The ConfigNet wraps the caller's settings, and the ESConfig it returns is then
            // completed in place. The same confNet is reused to initialize the logger, the data
            // cache and the manager, so all three read one configuration.
            ConfigNet confNet = new ConfigNet(esConfig);
            ESObjects.ESConfig esConfigFull = confNet.GetESConfig();

            // An empty or null language path falls back to the directory that MiscUtils reports,
            // so the next check always has a string to work on.
            if (String.IsNullOrEmpty(esConfigFull.LanguagePath))
                esConfigFull.LanguagePath = MiscUtils.GetCurrentDirectory();

	        // A trailing backslash is appended only when it is missing. For example, "lang"
	        // becomes "lang\" while "lang\" stays as it is, so there is never a doubled separator.
	        if(!esConfigFull.LanguagePath.EndsWith("\\"))
		        esConfigFull.LanguagePath += "\\";

            // LanguageNet is built first because both the logger and the manager take it in their
            // constructors; it is given the fixed base name "Language" and the language code "en".
            LanguageNet langNet = new LanguageNet(esConfigFull.LanguagePath, "Language", "en");

            LoggerNet lgnet = new LoggerNet(langNet);
            // The logger must exist before the data cache and the manager, since both receive it
            // at construction.
            lgnet.Initialize(confNet);

            DataCacheNet dtCacheNet = new DataCacheNet(langNet, lgnet);
            // The cache is initialized under the name "Default", the same name later passed to the
            // manager's Initialize.
            dtCacheNet.Initialize(confNet, "Default");

            TM1APINetManagerEx apiNet = new TM1APINetManagerEx(langNet, lgnet);
            // Initialize is the last step and receives the already initialized cache. Calling it
            // before the cache is set up would hand the manager an unprepared cache.
            apiNet.Initialize(confNet, dtCacheNet, "Default");

            return apiNet;
        }

        /// <summary>
        /// Only passes language and logger to the base constructor. Configuration and cache are
        /// supplied later through Initialize inside Create.
        /// </summary>
        private TM1APINetManagerEx(LanguageNet Lang, LoggerNet Logger)
            : base(Lang, Logger) { }

        public void TM1ApplicationFileAddBinary(string sData, string Name, string SystemName, string TM1Path, string Reference, ref Error errorInfo)
        {
            base.TM1ApplicationFileAddBinary(sData, Name, SystemName, TM1Path, Reference, ref errorInfo);
        }

        public void TM1ApplicationCreate(ESObjects.ESApplicationDefn defn)
        {
            base.TM1ApplicationCreate(defn);
        }

        public void TM1ApplicationPatch(ESObjects.ESApplicationDefn defn)
        {
            base.TM1ApplicationPatch(defn);
        }

        public void TM1ApplicationFileDelete(string Name, string TM1Path, ref Error errorInfo)
        {
            base.TM1ApplicationFileDelete(Name, TM1Path, ref errorInfo);
        }

        public void TM1AttributeDelete(string dimName, string hierarchyName, string attrName, ref Error errorInfo)
        {
            base.TM1AttributeDelete(dimName, hierarchyName, attrName, ref errorInfo);
        }

        /// <summary>
        /// Creates or modifies an attribute.
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <param name="attrName"></param>
        /// <param name="type"></param>
        public void TM1AttributeInsert(string dimName, string hierarchyName, string attrName, ESAttributeType? type, ref Error errorInfo)
        {
            // The nullable enum is sent to the base method as text. A set value becomes its enum
            // member name, and a null value does not throw, because ToString on an empty Nullable
            // returns an empty string.
            base.TM1AttributeInsert(dimName, hierarchyName, attrName, type.ToString(), ref errorInfo);
        }

        public void TM1AttributesInsert(string dimName, string hierarchyName, List<TM1AttributeDefn> attributes)
        {
            base.TM1AttributesInsert(dimName, hierarchyName, attributes);
        }


        /// <summary>
        /// Sets attribute values for the members of a dimension hierarchy.
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <param name="memberLookup"></param>
        public void TM1AttributeValuesSet(string dimName, string hierarchyName, Hashtable memberLookup)
        {
            base.TM1AttributeValuesSet(dimName, hierarchyName, memberLookup);
        }

        public void TM1ChoreCreateByDefn(string choreName, ESChoreDefn eSChoreDefn, ref RenneNia.Error errorInfo)
        {
            base.TM1ChoreCreateByDefn(choreName, eSChoreDefn, ref errorInfo);
        }

        public void TM1ChoreDelete(string name, ref Error errorInfo)
        {
            base.TM1ChoreDelete(name, ref errorInfo);
        }

        /// <summary>
        /// Unlike the overload above, this one takes no error argument, so failures are reported
        /// only however the base method handles them.
        /// </summary>
        public void TM1ChoreDelete(string choreName)
        {
            base.TM1ChoreDelete(choreName);
        }

        public void TM1CubeCreate(string Name, string[] dimAry, ref Error errorInfo)
        {
            base.TM1CubeCreate(Name, dimAry, ref errorInfo);
        }

        public void TM1CubeDelete(string Name, ref Error errorInfo)
        {
            base.TM1CubeDelete(Name, ref errorInfo);
        }


        public void TM1DimensionCreate(string dimName)
        {
            base.TM1DimensionCreate(dimName);
        }


        /// <summary>
        /// The member lookup is optional; leaving it out forwards null to the base call.
        /// </summary>
        public void TM1DimensionCreate(string Name, ref Error errorInfo, Hashtable memberLookup = null)
        {
            base.TM1DimensionCreate(Name, ref errorInfo, memberLookup);
        }

        /// <summary>
        /// Create a Hierarchy.
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="HierarchyName"></param>
        public void TM1HierarchyCreate(string DimName, string HierarchyName, Hashtable memberLookup = null)
        {
            // As with the dimension overload, leaving memberLookup out forwards null.
            base.TM1HierarchyCreate(DimName, HierarchyName, memberLookup);
        }

        /// <summary>
        /// Patch a Hierarchy.
        /// </summary>
        /// <param name="DimName"></param>
        /// <param name="HierarchyName"></param>
        public void TM1HierarchyPatch(string DimName, string HierarchyName, Hashtable memberLookup = null)
        {
            base.TM1HierarchyPatch(DimName, HierarchyName, memberLookup);
        }

        public void TM1HierarchyDelete(string DimName, string HierarchyName, ref Error errorInfo)
        {
            base.TM1HierarchyDelete(DimName, HierarchyName, ref errorInfo);
        }

        /// <summary>
        /// Both flags are passed through untouched; the copy behaviour they select is decided by
        /// the base method.
        /// </summary>
        public void TM1HierarchySaveAs(string DimName, string SrcHierarchyName, string DstHierarchyName, bool Overwrite, bool KeepExistingAttributes)
        {
            base.TM1HierarchySaveAs(DimName, SrcHierarchyName, DstHierarchyName, Overwrite, KeepExistingAttributes);
        }

        public void TM1DimensionDelete(string name, ref Error errorInfo)
        {
            base.TM1DimensionDelete(name, ref errorInfo);
        }

        /// <summary>
        /// Delete a member in a dimension hierarchy.
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <param name="elemId"></param>
        /// <param name="errorInfo"></param>
        public void TM1DimensionElementDelete(string dimName, string hierarchyName, string elemId, ref Error errorInfo)
        {
            base.TM1DimensionElementDelete(dimName, hierarchyName, elemId, ref errorInfo);
        }

        /// <summary>
        /// Mutiple members insert
        /// </summary>
        /// <param name="dimName"></param>
        /// <param name="hierarchyName"></param>
        /// <param name="Members"></param>
        public void TM1DimensionElementsInsert(string dimName, string hierarchyName, List<ESMember> Members)
        {
            base.TM1DimensionElementsInsert(dimName, hierarchyName, Members);
        }

        public void TM1DimensionElementInsert(string dimName, string hierarchyName, string parent, string insertAfterElem, string id, string name, string memberType, double weight, ref Error errorInfo)
        {
            base.TM1DimensionElementInsert(dimName, hierarchyName, parent, insertAfterElem, id, name, memberType, weight, ref errorInfo);
        }

        public void TM1FolderAdd(string path)
        {
            base.TM1FolderAdd(path);
        }

        public void TM1FolderDelete(string path)
        {
            base.TM1FolderDelete(path);
        }

        /// <summary>
        /// Returns a list of Chores that utilize the named process
        /// </summary>
        /// <param name="name"></param>
        /// <param name="errorInfo"></param>
        /// <returns></returns>
        public List<string> TM1ProcessChores(string name, ref Error errorInfo)
        {
            return base.TM1ProcessChores(name, ref errorInfo);
        }

        public ESProcessDefn TM1ProcessDefnGet(string processName)
        {
            return base.TM1ProcessDefnGet(processName);
        }

        public ESProcessDefn TM1ProcessDefnGet(string processName, ProcessDefnQueryFilters filters)
        {
            return base.TM1ProcessDefnGet(processName, filters);
        }

        public void TM1ProcessDelete(string p, ref Error errorInfo)
        {
            base.TM1ProcessDelete(p, ref errorInfo);
        }

        public void TM1RuleCreate(string CubeName, string Rule, ref Error errorInfo)
        {
            base.TM1RuleCreate(CubeName, Rule, ref errorInfo);
        }

        public void TM1RuleDelete(string CubeName, string Rule, ref Error errorInfo)
        {
            base.TM1RuleDelete(CubeName, Rule, ref errorInfo);
        }

        public void TM1SubsetCreate(ESSubsetDefn eSSubsetDefn, ref Error errorInfo)
        {
            // Forwards to TM1SubsetCreateByDefn rather than to a base method of the same name,
            // with the definition and error holder unchanged.
            TM1SubsetCreateByDefn(eSSubsetDefn, ref errorInfo);
        }

        public void TM1SubsetDelete(string dimName, string hierarchyName, string name, ref Error errorInfo, bool privateSubset)
        {
            // The privateSubset flag comes after the error argument here, so callers must keep
            // that parameter order.
            base.TM1SubsetDelete(dimName, hierarchyName, name, ref errorInfo, privateSubset);
        }

        public void TM1SubsetReplace(string dimName, string hierarchyName, string subsetName, ESSubsetDefn subsetDefn, ref Error errorInfo)
        {
            base.TM1SubsetReplace(dimName, hierarchyName, subsetName, subsetDefn, ref errorInfo);
        }

        public void TM1SubsetSaveAs(string dimName, string hierarchyName, string srcSubsetName, string dstSubsetName)
        {
            base.TM1SubsetSaveAs(dimName, hierarchyName, srcSubsetName, dstSubsetName);
        }


        public void TM1ProcessCreateByDefn(ESProcessDefn processDefn)
        {
            base.TM1ProcessCreateByDefn(processDefn);
        }

        public void TM1ProcessPatchByDefn(ESProcessDefn processDefn)
        {
            base.TM1ProcessPatchByDefn(processDefn);
        }

        public ESList TM1ViewDimensions(string cubeName, string viewName, bool privateView)
        {
            return base.TM1ViewDimensions(cubeName, viewName, privateView);
        }

        /// <summary>
        /// Returns the handle produced by the base call, created against the given work pool
        /// handle.
        /// </summary>
        public IntPtr TM1DimensionCreateEmpty(IntPtr hWorkPool)
        {
            return base.TM1DimensionCreateEmpty(hWorkPool);
        }

        public void TM1ViewClearByDefn(ESViewDefn viewDefn, bool privateView)
        {
            base.TM1ViewClearByDefn(viewDefn, privateView);
        }

        public ESView TM1View(ESViewDefn viewDefn)
        {
            // Always requests the view with privacy set to false through TM1ViewByDefn, so this
            // overload only addresses public views.
            return TM1ViewByDefn(viewDefn, false);
        }

        public ESView TM1View(CompareViewDataDefn compareViewDataDefn, ESViewDefn viewDefn)
        {
            // The cube name, view name and privacy flag all come from compareViewDataDefn, which
            // the base TM1View overload uses to identify the view.
            return base.TM1View(compareViewDataDefn.CubeName, compareViewDataDefn.ViewName, compareViewDataDefn.ViewIsPrivate);
        }
    }
}
