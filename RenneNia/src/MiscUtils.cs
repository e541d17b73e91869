/*
 * Static helpers that resolve dimension query parameters into MDX text, find view and subset
 * definitions in XML files on disk, and walk object graphs by dotted property paths with indexers
 * through reflection. They also scrape CAM namespaces from a login page and obtain a CAM passport,
 * either by running a script in a headless browser process or by posting a logon form and reading
 * response headers. The class keeps no state, so calls share nothing beyond what they pass to each
 * other. GetViewDefinitionIfExists hands off to GetViewDefinition. GetPropertyValue falls back to
 * GetCollectionElementByName and IsValueMatch. The public CAMPassportGet picks one of three
 * strategies and uses the private overload, QuoteArgument and ParseCAMPassport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Xml;
using System.Net;
using System.Web.Script.Serialization;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;


namespace RenneNia
{
    /// <summary>
    /// Holds no fields, so every method depends only on its arguments, the file system and the
    /// network.
    /// </summary>
    public static class MiscUtils
    {
        // query parameter might be a 1) a member, 2) an mdx script, or 3) a library script
        // if Member or Subset then just return the parameter itself
        // if MDX the mdxScript file is returned
        // if Library, the referenced mdx script (e.g. .txt file) is returned
        // e.g. library:MyLibrary(%Var1%:Value1)
        public static string EvaluateDimensionQueryParameter(string paramString, string physical_Path_To_MDX_Directory, out QueryParameterType queryParamType)
        {
            // Trimming first keeps leading whitespace from hiding a prefix, and the trimmed text
            // is what the Member fallback returns.
            paramString = paramString.Trim();

            // Prefixes are matched case-insensitively and in the order mdx, subset, library;
            // anything else falls through to the Member result at the end.
            if (paramString.ToLower().StartsWith("mdx:"))
            {
                queryParamType = QueryParameterType.MDX;
                // The whole text is lowercased and every "mdx:" occurrence is removed, not only
                // the prefix, e.g. "MDX:{[Dim].[A]}" returns "{[dim].[a]}".
                return paramString.ToLower().Replace("mdx:", "");
            }

            else if (paramString.ToLower().StartsWith("subset:"))
            {
                queryParamType = QueryParameterType.Subset;
                // Substring(7) drops exactly the length of "subset:" and keeps the original case,
                // e.g. "Subset:All Regions" returns "All Regions".
                return paramString.Substring(7);
            }

            else if (paramString.ToLower().StartsWith("library:"))
            {
                bool hasParameters = false;
                // The script name is lowercased, so the .txt lookup below always uses a lowercase
                // file name.
                string scriptName = paramString.ToLower().Replace("library:", "").Trim();

                // check for parameters
                if (scriptName.Contains("("))
                {
                    hasParameters = true;
                    // Everything from the first '(' on is cut away, e.g.
                    // "library:Sales(Year:2020)" leaves "sales".
                    scriptName = scriptName.Substring(0, scriptName.IndexOf('('));
                }



                // An empty name, as from "library:" or "library:(Year:2020)", loads nothing and
                // the whole input is returned as a Member.
                if (!String.IsNullOrEmpty(scriptName))
                {
                    // A library script is the file <name>.txt directly under the MDX directory.
                    string scriptPath = Path.Combine(physical_Path_To_MDX_Directory, scriptName + ".txt");

                    // A name whose relative segments resolve outside the MDX directory counts as
                    // not found, as does a missing file; both fall through to the Member result.
                    if (IsPathInsideDirectory(scriptPath, physical_Path_To_MDX_Directory) && File.Exists(scriptPath))
                    {
                        // load the text version of the script
                        StreamReader sr = null;
                        string mdxScript = "";

                        // Read or parse failures propagate to the caller, and the finally block
                        // still closes the reader.
                        try
                        {
                            sr = File.OpenText(scriptPath);
                            mdxScript = sr.ReadToEnd();

                            // Evaluate parameters
                            if (!String.IsNullOrEmpty(mdxScript) && hasParameters)
                            {
                                // The list is cut from the original-case input, so values keep
                                // their case, and it is bounded by the first '(' and the first ')'
                                // after it. For example, "library:Sales(Year:2020,Region:North)"
                                // gives "Year:2020,Region:North".
                                string paramList = paramString.Substring(paramString.IndexOf('(') + 1);
                                // With no ')' IndexOf returns -1, so Substring throws
                                // ArgumentOutOfRangeException and the call fails.
                                paramList = paramList.Substring(0, paramList.IndexOf(')'));

                                if (!String.IsNullOrEmpty(paramList))
                                {
                                    // Pairs are comma separated, so a value cannot itself contain
                                    // a comma.
                                    string[] paramSet = paramList.Split(',');

                                    foreach (string paramItem in paramSet)
                                    {
                                        // Empty items from doubled or trailing commas, e.g.
                                        // "Year:2020,", are skipped.
                                        if (String.IsNullOrEmpty(paramItem))
                                            continue;

                                        // split param name and value
                                        string[] keyValuePair = paramItem.Split(':');

                                        // Items without exactly one colon are ignored, so a value
                                        // containing ':' is never substituted.
                                        if (keyValuePair.Length != 2)
                                            continue;

                                        // The key is trimmed, lowercased and wrapped in percent
                                        // signs, so "Year:2020" replaces every "%year%" in the
                                        // script with "2020". The value is inserted untrimmed.
                                        mdxScript = mdxScript.ToLower().Replace("%" + keyValuePair[0].ToLower().Trim() + "%", keyValuePair[1]);
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            // Runs whether or not substitution throws, so the file handle is
                            // released on every path.
                            if (sr != null)
                            {
                                sr.Close();
                                sr.Dispose();
                            }
                        }

                        // Loaded library scripts report MDX, so callers handle them like inline
                        // mdx: text.
                        queryParamType = QueryParameterType.MDX;
                        return mdxScript;
                    }
                }
            }

            // Reached for plain member names and for library references that are empty, outside
            // the directory or missing on disk.
            queryParamType = QueryParameterType.Member;
            return paramString;
        }


        // uses the Directory_To_Search member in the config file to look for the view definition
        // the view can be a public view or a private view
        public static XmlDocument GetViewDefinitionIfExists(string cubeName, string viewName, string Directory_To_Search)
        {
            // Any exception, such as a missing search directory, is swallowed and the method
            // returns null.
            try
            {
                bool viewDefinitionExists = false;
                // The expected layout is <search dir>/<cubeName>/<cleaned view name>.xml, e.g.
                // cube "Sales" gives "Sales/" + CleanName(viewName) + ".xml".
                string viewRelativePath = cubeName + "/" + TextUtils.CleanName(viewName) + ".xml";
                string viewPhysicalPath = Path.Combine(Directory_To_Search, viewRelativePath);

                // 1) check the standard place first
                if (IsPathInsideDirectory(viewPhysicalPath, Directory_To_Search) && File.Exists(viewPhysicalPath))
                    viewDefinitionExists = true;
                else // 2) look through all the sub-directories
                {
                    // The fallback scans only the immediate subdirectories, one level deep. A view
                    // file stored under another cube's folder is still found, and the first match
                    // in enumeration order wins.
                    DirectoryInfo viewDI = new DirectoryInfo(Directory_To_Search);
                    DirectoryInfo[] dirs = viewDI.GetDirectories();

                    // look through all the sub-directories
                    foreach (DirectoryInfo dir in dirs)
                    {
                        // if the definition already exists, stop the loop
                        if (viewDefinitionExists)
                            break;

                        // Files directly in the search directory itself are not examined by this
                        // fallback.
                        FileInfo[] files = dir.GetFiles();

                        foreach (FileInfo file in files)
                        {
                            // if it's not an xml, then continue
                            if (file.Extension.ToLower() != ".xml")
                                continue;
                            
                            // Only the file name is compared, ignoring case, against the name
                            // built from the cleaned view name.
                            if (file.Name.ToLower() == Path.GetFileName(viewRelativePath).ToLower())
                            {
                                viewPhysicalPath = file.FullName;
                                viewDefinitionExists = true;
                                break;
                            }
                        } // foreach
                    } // foreach
                } // if else

                // now read in the view element..
                if (viewDefinitionExists)
                    return GetViewDefinition(viewPhysicalPath);
            }
            catch (Exception)
            {
                // do nothing!
            }

            // Null when the file is found nowhere or when any step threw.
            return null;
        }

        // true if the path resolves to a location within the given base directory
        private static bool IsPathInsideDirectory(string path, string baseDirectory)
        {
            // An empty base directory is taken as the current working directory.
            string baseFull = Path.GetFullPath(String.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);

            // The trailing separator keeps sibling folders from matching, e.g. base "C:\mdx"
            // becomes "C:\mdx\", so "C:\mdxold\a.txt" is rejected.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFull += Path.DirectorySeparatorChar;

            // GetFullPath resolves ".." segments, e.g. "C:\mdx\..\x.txt" becomes "C:\x.txt", which
            // then fails the prefix test.
            string fullPath = Path.GetFullPath(path);

            // The prefix test ignores case, matching a case-insensitive file system.
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Expects a root whose Cube children carry a Name attribute, each holding View children
        /// with a Name attribute, and returns the matching View element or null.
        /// </summary>
        public static XmlNode GetPublishedViewNode(XmlDocument viewsXML, string cubeName, string viewName)
        {
            // A null document or one with no root element yields null instead of throwing.
            if (viewsXML == null)
                return null;
            
            if (viewsXML.DocumentElement == null)
                return null;

            XmlNode cubeNode = null;
            XmlNode viewNode = null;

            // problem with XPath where single quote in an attribute is causing an error

            // iterate through the cubes and find the one that matches cubeName
            try
            {
                // The name is placed inside double quotes in the XPath. A name containing a double
                // quote makes the expression invalid, and the swallowed XPathException leaves the
                // result null.
                cubeNode = viewsXML.DocumentElement.SelectSingleNode("Cube[@Name=\"" + cubeName + "\"]");
            }
            catch (System.Xml.XPath.XPathException) { }

            if (cubeNode != null)
            {
                try
                {
                    // then iterate through the views and find one that mathces viewName
                    viewNode = cubeNode.SelectSingleNode("View[@Name=\"" + viewName + "\"]");
                }
                catch (System.Xml.XPath.XPathException) { }
            }

            // Null when the cube or the view is not found, or when either query failed to parse.
            return viewNode;
        }

        /// <summary>
        /// Searches one XML file of subset definitions, optionally filtered by the DimName
        /// attribute, and returns the first element whose WebMethod or Name matches subsetName
        /// after CleanName and lowercasing.
        /// </summary>
        public static XmlNode GetSubsetDefinitionIfExists(string dimName, string subsetName, string File_To_Search)
        {            
            if (File.Exists(File_To_Search)) // SystemSubsets
            {
                try
                {
                    XmlAttribute attrib = null;
                    string attribValue = "";
                    XmlDocument SystemSubsetsXML = new XmlDocument();
                    // A null resolver stops the loader from fetching external DTDs or entities
                    // referenced by the file.
                    SystemSubsetsXML.XmlResolver = null;
                    SystemSubsetsXML.Load(File_To_Search);

                    if (SystemSubsetsXML.DocumentElement != null)
                    {
                        // With no dimension name every child element of the root is a candidate.
                        string xpathFragment = "*";

                        if (!String.IsNullOrEmpty(dimName))
                            xpathFragment = "*[@DimName=\"" + dimName + "\"]";

                        XmlNodeList subsetNL = SystemSubsetsXML.DocumentElement.SelectNodes(xpathFragment);

                        foreach (XmlNode subsetNode in subsetNL)
                        {
                            // For each candidate the WebMethod attribute is checked before the
                            // Name attribute.
                            attrib = (XmlAttribute)subsetNode.Attributes.GetNamedItem("WebMethod");

                            if (attrib != null)
                                attribValue = attrib.Value;

                            if (!String.IsNullOrEmpty(attribValue))
                            {
                                // Both sides go through CleanName and ToLower, so differences that
                                // CleanName removes and differences of case do not prevent a
                                // match.
                                if (TextUtils.CleanName(attribValue).ToLower() == TextUtils.CleanName(subsetName).ToLower())
                                    return subsetNode;
                            }

                            attrib = (XmlAttribute)subsetNode.Attributes.GetNamedItem("Name");

                            if (attrib != null)
                                attribValue = attrib.Value;

                            if (!String.IsNullOrEmpty(attribValue))
                            {
                                if (TextUtils.CleanName(attribValue).ToLower() == TextUtils.CleanName(subsetName).ToLower())
                                    return subsetNode;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            
            // Null when the file is missing, nothing matches, or loading or querying threw, since
            // the catch is empty.
            return null;
        }

        /// <summary>
        /// Loads a saved view file whose root wraps the actual definition, and returns that inner
        /// element as a document of its own.
        /// </summary>
        public static XmlDocument GetViewDefinition(string physicalPath)
        {
            try
            {
                if (File.Exists(physicalPath))
                {
                    // read in the definition of the view
                    using (StreamReader viewSR = new StreamReader(physicalPath))
                    {
                        string viewString = viewSR.ReadToEnd();

                        // remove the junky crap from the string
                        XmlDocument viewXD = new XmlDocument();
                        viewXD.XmlResolver = null;
                        // The raw text goes through GetLegalXMLString before parsing, and the null
                        // resolver keeps external references from being fetched.
                        viewXD.LoadXml(XMLUtils.GetLegalXMLString(viewString));

                        if (viewXD.DocumentElement != null)
                        {
                            if (viewXD.DocumentElement.FirstChild != null)
                            {
                                // Only the first child of the root is kept, e.g. "<Root><View
                                // .../></Root>" yields a document whose root is the View element.
                                string desiredString = viewXD.DocumentElement.FirstChild.OuterXml;

                                XmlDocument viewDefn = new XmlDocument();
                                viewDefn.XmlResolver = null;
                                viewDefn.LoadXml(desiredString);

                                return viewDefn;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Null when the file is missing, the root is empty, or reading or parsing threw.
            return null;
        }

        /// <summary>
        /// Finds the column element in a view definition whose Name matches a dimension name.
        /// </summary>
        public static XmlNode GetColumnNode(XmlDocument viewDefn, string dimName)
        {
            XmlNodeList columnNL = viewDefn.SelectNodes("*/Columns/*");

            foreach (XmlNode columnNode in columnNL)
            {
                if (columnNode.NodeType != XmlNodeType.Element)
                    continue;

                XmlAttribute nameAttrib = XMLUtils.XmlGetAttribute(columnNode, "Name");

                if (nameAttrib == null)
                    continue;
                
                // Both names are lowercased, trimmed and stripped of all spaces, so "Product Line"
                // matches "productline".
                if (nameAttrib.Value.ToLower().Trim().Replace(" ", "") == dimName.ToLower().Trim().Replace(" ", ""))
                    return columnNode;
            }

            // Null when no column carries a matching Name.
            return null;
        }

        public static string GetCurrentDirectory()
        {
            // CodeBase is a file URI of the executing assembly, so the result is that assembly's
            // folder, not the process working directory.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            // UriBuilder.Path stays escaped, so unescaping turns "%20" back into spaces before the
            // directory part is taken.
            var unescapeDataString = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(unescapeDataString);
        }

        /// <summary>
        /// Sets a public instance property found case-insensitively, converting the value with
        /// Convert.ChangeType, e.g. the string "42" for an int property. It returns false when the
        /// property is missing, the value is null, or conversion or the setter throws.
        /// </summary>
        public static bool SetObjectProperty(string propertyName, object instance, object value)
        {
            PropertyInfo savedMemberPI = instance.GetType().GetProperty(propertyName,
                                                                        BindingFlags.IgnoreCase |
                                                                        BindingFlags.Instance | BindingFlags.Public |
                                                                        BindingFlags.GetProperty);

            if (savedMemberPI != null)
            {
                object returnValue = null;

                if (value != null)
                {
                    try
                    {
                        // ChangeType needs a value that can be converted to the property type, so
                        // non-convertible types fail and return false.
                        returnValue = Convert.ChangeType(value, savedMemberPI.PropertyType);
                        savedMemberPI.SetValue(instance, returnValue, null);
                        return true;
                    }
                    catch { }
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by runtime type name only, ignoring the namespace. Columns and attributes
        /// compare Name and dimensions compare DimName, exactly and case-sensitively; other types
        /// never match.
        /// </summary>
        private static bool IsValueMatch(object srcObject, string strValue)
        {
            if (srcObject.GetType().Name == "ESColumn" || srcObject.GetType().Name == "ESAttribute")
            {
                PropertyInfo nameProperty = srcObject.GetType().GetProperty("Name");

                if (nameProperty != null)
                {
                    object nameValue = nameProperty.GetValue(srcObject, null);

                    if (nameValue.ToString() == strValue)
                        return true;
                }
            }
            else if (srcObject.GetType().Name == "ESRowDimension" || srcObject.GetType().Name == "ESDimension")
            {
                PropertyInfo nameProperty = srcObject.GetType().GetProperty("DimName");

                if (nameProperty != null)
                {
                    object nameValue = nameProperty.GetValue(srcObject, null);

                    if (nameValue.ToString() == strValue)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the integer inside "&lt;collectionName&gt;[...]" in value, e.g. ("columns",
        /// "Columns[3]") gives 3. It returns -1 when there is no match or the bracket text is not
        /// an integer.
        /// </summary>
        public static int GetCollectionIndex(string collectionName, string value)
        {
            int returnValue = -1;

            // collectionName becomes part of the pattern unescaped, and the lazy group stops at
            // the first ']'.
            Regex regex = new Regex(collectionName + "\\[(.*?)\\]", RegexOptions.IgnoreCase);

            Match match = regex.Match(value);

            if (!match.Success)
                return returnValue;

            string result = match.Result("$1");

            int intValue = -1;

            if (Int32.TryParse(result, out intValue))
                returnValue = intValue;

            return returnValue;
        }

        /// <summary>
        /// Names are built like: elements[name1], columns[name2]
        /// </summary>
        /// <param name="srcCollection">The source collection</param>
        /// <param name="elemName">The object name e.g. 'name1' or 'predicate'</param>
        /// <param name="collectionIdx">The index of the matching object in the collection, or -1 if none matches</param>
        /// <returns>An object corresponding to an element in the collection</returns>
        public static object GetCollectionElementByName(Object srcCollection, string elemName, ref int collectionIdx)
        {
            int idx = 0;

            // Arrays and ILists are scanned the same way, and idx counts positions so
            // collectionIdx is zero-based.
            if (srcCollection.GetType().IsArray)
            {
                Object[] collection;

                // The 'as object[]' cast relies on array covariance for arrays of reference types.
                Object[] arrayCollection = srcCollection as Object[];

                collection = arrayCollection;

                if (collection.Length > 0)
                {
                    // try to find a match
                    foreach (Object element in collection)
                    {
                        if (IsValueMatch(element, elemName))
                        {
                            collectionIdx = idx;
                            return element;
                        }

                        idx++;
                    }
                }
            }
            else
            {
                // Anything that is not an array is treated as an IList.
                IList collection = srcCollection as IList;

                if (collection.Count > 0)
                {
                    // try to find a match
                    foreach (Object element in collection)
                    {
                        if (IsValueMatch(element, elemName))
                        {
                            collectionIdx = idx;
                            return element;
                        }

                        idx++;
                    }
                }
            }

            // Signals no match with -1 and null, which includes empty collections.
            collectionIdx = -1;
            return null;
        }

        /// <summary>
        /// Convenience overload that discards the rewritten path.
        /// </summary>
        public static object GetPropertyValue(object srcobj, string propertyName)
        {
            string fixedPropertyName = "";
            return GetPropertyValue(srcobj, propertyName, ref fixedPropertyName);
        }

        /// <summary>
        /// Convenience overload that discards the parent object.
        /// </summary>
        public static object GetPropertyValue(object srcobj, string propertyName, ref string fixedPropertyName)
        {
            object parentObj = null;
            return GetPropertyValue(srcobj, propertyName, ref fixedPropertyName, ref parentObj);
        }

        /// <summary>
        /// Walks a dotted path such as "Rows[2].DimName" or "Columns['Product'].Name" from srcobj.
        /// Each segment is a public property, and bracketed segments pick an element by position or
        /// by Name/DimName.
        /// </summary>
        public static object GetPropertyValue(object srcobj, string propertyName, ref string fixedPropertyName, ref object parentObj)
        {
            // The path is returned unchanged except where a quoted name is rewritten into its
            // numeric index below.
            fixedPropertyName = propertyName;
            
            if (srcobj == null)
                return null;

            object returnValue = srcobj;

            // The split happens before brackets are parsed, so a quoted name inside brackets must
            // not contain a dot.
            string[] nameParts = propertyName.Split('.');

            foreach (string objName in nameParts)
            {
                if (returnValue == null)
                    return null;

                // After the loop parentObj holds the object that owns the last segment, e.g. for
                // "A.B.C" it is the value of A.B.
                parentObj = returnValue;

                // check if it's a collection or indexed array
                if (!objName.Contains("["))
                {
                    // no index specified get the property by name
                    PropertyInfo property = returnValue.GetType().GetProperty(objName);

                    if (property == null)
                        return null;

                    returnValue = property.GetValue(returnValue, null);
                }
                else
                {
                    // index specified e.g. object[2] or object['name']
                    int indexStartPos = objName.IndexOf("[") + 1;
                    // The property name is the part before '[', e.g. "Columns" from
                    // "Columns['Product']".
                    string objectName = objName.Substring(0, indexStartPos - 1);

                    PropertyInfo property = returnValue.GetType().GetProperty(objectName);

                    if (property == null)
                        return null;

                    int elemIndex = -1;
                    string valueParam = "";

                    // A quote right after '[' selects lookup by name; otherwise the bracket text
                    // is parsed as an integer.
                    if (objName.Contains("['") || objName.Contains("[\""))
                    {
                        // object name specified
                        Regex regex = new Regex(objectName + "\\[(.*?)\\]", RegexOptions.IgnoreCase);

                        Match match = regex.Match(objName);

                        // The bracket text has its surrounding quotes trimmed, e.g.
                        // "Columns['Product']" gives "Product".
                        valueParam = match.Result("$1").Trim(new char[] { '"', '\'' });
                    }
                    else
                        elemIndex = Int32.Parse(objName.Substring(indexStartPos, objName.Length - indexStartPos - 1));

                    object collection = property.GetValue(returnValue, null);

                    if (collection != null && collection.GetType().IsArray)
                    {
                        Object[] collectionObj;

                        Object[] arrayCollection = collection as Object[];

                        collectionObj = arrayCollection;
                        
                        // if index greater than or equal to array size then look the element up by name
                        if ((collectionObj.Length <= elemIndex) || (elemIndex == -1))
                        {
                            returnValue = GetCollectionElementByName(collectionObj, valueParam, ref elemIndex);

                            if (elemIndex != -1)
                                fixedPropertyName = fixedPropertyName.Replace(objName, objectName + "[" + elemIndex + "]");
                        }
                        else
                            returnValue = collectionObj[elemIndex];
                    }
                    else
                    {
                        IList collectionObj = collection as IList;

                        if (collectionObj != null)
                        {
                            if ((collectionObj.Count <= elemIndex) || (elemIndex == -1))
                            {
                                returnValue = GetCollectionElementByName(collectionObj, valueParam, ref elemIndex);

                                if (elemIndex != -1)
                                    fixedPropertyName = fixedPropertyName.Replace(objName, objectName + "[" + elemIndex + "]");
                            }
                            else
                                returnValue = collectionObj[elemIndex];
                        }
                    }
                }
            }

            // Null when any segment's property is missing, an intermediate value is null, or a
            // name lookup found nothing.
            return returnValue;
        }


        /// <summary>
        /// Serializes obj as indented DataContract XML without an XML declaration, using the
        /// object's runtime type as the contract.
        /// </summary>
        public static string SerializeToString(object obj)
        {
            DataContractSerializer dataContractSerializer = new DataContractSerializer(obj.GetType());

            StringBuilder sb = new StringBuilder();

            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.OmitXmlDeclaration = true;
            xmlSettings.Indent = true;

            XmlWriter xmlWriter = XmlWriter.Create(sb, xmlSettings);

            dataContractSerializer.WriteObject(xmlWriter, obj);

            // Closing flushes the writer into the StringBuilder; reading sb before this could miss
            // buffered output.
            xmlWriter.Close();

            return sb.ToString();
        }

        /// <summary>
        /// Reads a field or property value and returns null for any other kind of member.
        /// </summary>
        public static object GetValue(object instance, MemberInfo memberInfo)
        {
            object memberValue = null;

            if (memberInfo is FieldInfo)
            {
                memberValue = (memberInfo as FieldInfo).GetValue(instance);
            }

            if (memberInfo is PropertyInfo)
            {
                memberValue = (memberInfo as PropertyInfo).GetValue(instance, null);
            }

            return memberValue;
        }

        /// <summary>
        /// Null when the member's value is not an IList.
        /// </summary>
        public static IList GetList(object instance, MemberInfo memberInfo)
        {
            return GetValue(instance, memberInfo) as IList;
        }
        
        /// <summary>
        /// Fetches the page at CamUri and scrapes the visible text of every option inside the
        /// select named CAMNamespace. It relies on the literal markup '&lt;select
        /// name="CAMNamespace"' and returns an empty list when that is absent.
        /// </summary>
        public static List<string> CAMNamespacesGet(TM1Connection connection)
        {
            List<string> camNamespaces = new List<string>();

            // No request is made without a CAM URI.
            if (String.IsNullOrEmpty(connection.CamUri))
                throw new Exception("CAM Uri is not specified");

            HttpWebRequest request = WebRequest.Create(connection.CamUri) as HttpWebRequest;

            if (!String.IsNullOrEmpty(connection.Proxy))
                request.Proxy = new WebProxy(connection.Proxy);

            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                // Other status codes that GetResponse returns without throwing end in an exception
                // carrying the status description.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        string text = reader.ReadToEnd();

                        int selectIdx = text.IndexOf("<select name=\"CAMNamespace\"");

                        if (selectIdx != -1)
                        {
                            int endSelectIdx = text.IndexOf("</select>", selectIdx);

                            if (endSelectIdx != -1)
                            {
                                // Keeps only the text from the select tag up to its closing tag,
                                // so options elsewhere on the page are ignored.
                                string ns = text.Substring(selectIdx, endSelectIdx - selectIdx);

                                int optionIdx = ns.IndexOf("<option");

                                if (optionIdx != -1)
                                {
                                    string options = ns.Substring(optionIdx);

                                    // Each pass takes everything up to and including the next
                                    // "</option>", then trims that off the front. For example,
                                    // "<option value="a">A</option><option>B</option>" yields "A"
                                    // and then "B". startPos stays 0.
                                    for (int optionEndTagPos = options.IndexOf("</option>"), startPos = 0; optionEndTagPos != -1; optionEndTagPos = options.IndexOf("</option>"))
                                    {
                                        string option = options.Substring(startPos, optionEndTagPos + @"</option>".Length);

                                        // The group captures the text after the last '>' that
                                        // comes before "</option>", so attribute values are
                                        // skipped and the display text is kept. Empty option text
                                        // is not added.
                                        Match optionNameRegexMatch = new Regex(@"<option.*>(.*)</option>").Match(option);

                                        if (optionNameRegexMatch.Success)
                                        {
                                            string optionName = optionNameRegexMatch.Groups[1].Value;

                                            if (!string.IsNullOrEmpty(optionName))
                                                camNamespaces.Add(optionName);
                                        }

                                        options = options.Substring(option.Length);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception("HttpStatus: " + response.StatusDescription);
            }

            return camNamespaces;
        }

        // quotes a command line argument so that embedded quotes and backslashes survive
        private static string QuoteArgument(string arg)
        {
            // For example, a"b becomes a\"b, and x\"y becomes x\\\"y.
            string escaped = Regex.Replace(arg, @"(\\*)""", "$1$1\\\"");
            // For example, C:\dir\ becomes C:\dir\\, so the result is "C:\dir\\" once it is
            // wrapped in quotes.
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Runs the headless browser with the script and its JSON arguments, watching stdout for a
        /// line starting "cam_passport=". It throws only when stderr produced text and no passport
        /// was seen; after a timeout it returns whatever was captured, possibly an empty string.
        /// </summary>
        private static string CAMPassportGet(AuthScriptData data, ProcessStartInfo processStartInfo)
        {
            string camPassportString = "";

            if (!File.Exists(data.ScriptPath))
                throw new Exception("Headless browser script file does not exist");

            // The whole serialized argument string becomes one quoted argument.
            string args = data.ScriptArgs;
            if (!String.IsNullOrEmpty(args))
                args = QuoteArgument(args);
            
            string processError = "";

            Process process = new Process();
            try
            {
                string arguments = "\"" + data.ScriptPath + "\" " + args;

                process.StartInfo.FileName = data.HeadlessBrowserPath;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                // Redirecting stdout and stderr requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                // The handlers run on other threads and write to the captured locals; a later
                // non-empty passport line replaces an earlier one.
                process.OutputDataReceived += new DataReceivedEventHandler((s, e) =>
                {
                    if (e != null && e.Data != null)
                    {
                        string output = e.Data;

                        if (output.StartsWith("cam_passport="))
                        {
                            output = output.Replace("cam_passport=", "");

                            if (!String.IsNullOrEmpty(output))
                                camPassportString = output;
                        }

                        // Observers see the line after the "cam_passport=" prefix has been
                        // stripped, when it had one.
                        if (processStartInfo != null && processStartInfo.OutputDataReceived != null)
                            processStartInfo.OutputDataReceived(output);
                    }
                });
                process.ErrorDataReceived += new DataReceivedEventHandler((s, e) =>
                {
                    if (e != null && !String.IsNullOrEmpty(e.Data))
                    {
                        if (processStartInfo != null && processStartInfo.ErrorDataReceived != null)
                            processStartInfo.ErrorDataReceived(e.Data);

                        processError += e.Data + Environment.NewLine;
                    }
                });

                // BeginOutputReadLine and BeginErrorReadLine are only valid after Start.
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The timeout is in milliseconds. If it runs out, the finally block kills the
                // still-running process. Once it has exited, the untimed wait lets the output
                // handlers finish with the last lines.
                if (process.WaitForExit(data.Timeout))
                    process.WaitForExit();

                // if there was an error and there's no passport string throw an error
                if (!String.IsNullOrEmpty(processError) && String.IsNullOrEmpty(camPassportString))
                    throw new Exception(processError);
            }
            finally
            {
                try
                {
                    // Kills the process left running by a timeout or an exception. Errors from
                    // Kill, such as the process exiting just before it, are ignored.
                    if (!process.HasExited)
                        process.Kill();
                }
                catch { }
            }

            return camPassportString;
        }

        /// <summary>
        /// Returns the text between "cam_passport=" and the next ';', e.g. "x cam_passport=ABC123;
        /// y" gives "ABC123". It returns "" when either marker is missing.
        /// </summary>
        private static string ParseCAMPassport(string text)
        {
            string camPassport = "";

            if (!String.IsNullOrEmpty(text))
            {
                int camPassportPos = text.IndexOf("cam_passport=");

                if (camPassportPos != -1)
                {
                    int endPos = text.IndexOf(';', camPassportPos);

                    if (endPos != -1)
                    {
                        camPassportPos += "cam_passport=".Length;
                        camPassport = text.Substring(camPassportPos, endPos - camPassportPos);
                    }
                }
            }

            return camPassport;
        }

        /// <summary>
        /// Retrieves the CAM passport
        /// </summary>
        public static string CAMPassportGet(TM1Connection connection, ProcessStartInfo processStartInfo = null)
        {
            // The default headless browser executable sits next to this assembly.
            string headlessBrowserPath = Path.Combine(GetCurrentDirectory(), Resource.DefaultHeadlessBrowserName);

            string camPassportString = String.Empty;

            // if the auth script is specified, use it
            if (!String.IsNullOrEmpty(connection.AuthScript))
            {
                // Creating an empty options object lets the code below read its fields and
                // callbacks without null checks.
                if (processStartInfo == null)
                    processStartInfo = new ProcessStartInfo();

                // The script path is combined with the assembly folder; Path.Combine returns
                // AuthScript unchanged when it is rooted.
                string authScriptPath = Path.Combine(GetCurrentDirectory(), connection.AuthScript);

                // create the auth script data source
                AuthScriptData requestData = new AuthScriptData();

                requestData.CamDispatchUri = connection.CamUri;
                requestData.CamNamespace = connection.CamNamespace;
                requestData.Username = connection.UserName;
                requestData.Password = connection.Password;
                requestData.Proxy = new Proxy(connection.Proxy);

                ProcessStartInfo p = new ProcessStartInfo();

                // create a temp file
                string outputFilePath = "";

                // In file mode the script writes to a file named after the current tick count plus
                // .txt, and pipes are disabled. The passport is then parsed from that file once
                // StartProcessAsUser returns.
                if (connection.AuthScriptWriteToFile)
                {
                    if (!String.IsNullOrEmpty(connection.AuthScriptWriteDirectory))
                        outputFilePath = Path.Combine(connection.AuthScriptWriteDirectory, DateTime.Now.Ticks.ToString() + ".txt");
                    else
                        outputFilePath = Path.Combine(GetCurrentDirectory(), DateTime.Now.Ticks.ToString() + ".txt");

                    p.EnableIOPipes = false;
                    requestData.AuthScriptOutputFile = outputFilePath;
                    p.OutputFile = outputFilePath;
                }
                else
                    p.EnableIOPipes = true;

                JavaScriptSerializer jss = new JavaScriptSerializer();
                // The request data is passed to the script as a single quoted JSON argument.
                string str = jss.Serialize(requestData);

                // A custom executable is resolved against the assembly folder; without one the
                // default headless browser is used.
                string exePath = processStartInfo.ExePath;

                if (String.IsNullOrEmpty(exePath))
                    exePath = headlessBrowserPath;
                else
                    exePath = Path.Combine(GetCurrentDirectory(), exePath);

                p.Username = processStartInfo.Username;
                p.Password = processStartInfo.Password;
                p.Domain = processStartInfo.Domain;
                p.ExePath = exePath;
                p.Timeout = connection.AuthScriptTimeout;
                // Arguments are a leading space, the quoted script path, then the quoted JSON.
                p.Arguments = String.Format(" \"{0}\" {1}", authScriptPath, QuoteArgument(str));
                p.CurrentDirectory = GetCurrentDirectory();
                p.OutputDataReceived = new Action<string>((s) =>
                {
                    // Each received line is parsed on its own and replaces the stored value with
                    // that line's result.
                    camPassportString = ParseCAMPassport(s);

                    if (processStartInfo.OutputDataReceived != null)
                        processStartInfo.OutputDataReceived(s);
                });
                p.ErrorDataReceived = new Action<string>((s) =>
                {
                    if (processStartInfo.ErrorDataReceived != null)
                        processStartInfo.ErrorDataReceived(s);
                });

                Impersonation.StartProcessAsUser(p);

                if (!String.IsNullOrEmpty(outputFilePath))
                {
                    // let's read from the output file
                    if (File.Exists(outputFilePath))
                    {
                        try
                        {
                            string contents = File.ReadAllText(outputFilePath);
                            camPassportString = ParseCAMPassport(contents);
                        }
                        finally
                        {
                            // delete it
                            try
                            {
                                // Runs from finally, so deletion is attempted even when reading or
                                // parsing throws, and delete errors are ignored.
                                if (connection.AuthScriptDeleteOutputFile)
                                    File.Delete(outputFilePath);
                            }
                            catch { }
                        }
                    }
                }
            }
            else if (connection.VersionMajor >= 11)
            {
                // Without user name, password and CAM URI this branch does nothing and the method
                // returns an empty string.
                if (!String.IsNullOrEmpty(connection.UserName) && !String.IsNullOrEmpty(connection.Password) && !String.IsNullOrEmpty(connection.CamUri))
                {
                    AuthScriptData data = new AuthScriptData();

                    data.CamDispatchUri = connection.CamUri;
                    data.SigninBtnSelector = connection.PASigninBtnSelector;
                    data.PasswordInputSelector = connection.PAPasswordInputSelector;
                    data.UsernameInputSelector = connection.PAUsernameInputSelector;
                    data.Username = connection.UserName;
                    data.Password = connection.Password;
                    data.Proxy = new Proxy(connection.Proxy);
                    data.Timeout = connection.AuthScriptTimeout;
                    data.HeadlessBrowserPath = connection.HeadlessBrowserPath;

                    if (String.IsNullOrEmpty(data.HeadlessBrowserPath))
                        data.HeadlessBrowserPath = headlessBrowserPath;

                    string headlessBrowserScript = connection.AuthScript;

                     if (String.IsNullOrEmpty(headlessBrowserScript))
                        headlessBrowserScript = Path.Combine(GetCurrentDirectory(), Resource.DefaultHeadlessBrowserScriptName);

                     // A missing script fails before any process is started, and the message
                     // includes the path.
                     if (!File.Exists(headlessBrowserScript))
                     {
                         throw new Exception("Script does not exist or is not accessible. Script path: [" + headlessBrowserScript + "].");
                     }

                    data.ScriptPath = headlessBrowserScript;

                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    // The request data is serialized with JavaScriptSerializer and passed to the
                    // browser as its script arguments.
                    data.ScriptArgs = jss.Serialize(data);

                    camPassportString = CAMPassportGet(data, processStartInfo);
                }
            }
            else
            {
                string postData = "";

                HttpWebRequest camRequest = WebRequest.Create(connection.CamUri) as HttpWebRequest;

                camRequest.Method = "POST";
                camRequest.ContentType = "application/x-www-form-urlencoded";
                // Delegation level lets the server use the caller's Windows identity onward when
                // default credentials are sent.
                camRequest.ImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Delegation;

                if (!String.IsNullOrEmpty(connection.Proxy))
                    camRequest.Proxy = new WebProxy(connection.Proxy);

                // With no user name the request uses the default Windows credentials and a logonAs
                // form. Otherwise the explicit credentials go in the body, URL-escaped, e.g. "a&b"
                // becomes "a%26b".
                camRequest.UseDefaultCredentials = String.IsNullOrEmpty(connection.UserName);

                if (!camRequest.UseDefaultCredentials)
                    postData = String.Format("CAMNamespace={0}&CAMUsername={1}&CAMPassword={2}",
                                             Uri.EscapeDataString(connection.CamNamespace ?? ""),
                                             Uri.EscapeDataString(connection.UserName ?? ""),
                                             Uri.EscapeDataString(connection.Password ?? ""));
                else
                    postData = "encoding=UTF-8&m=portal%2Fmain.xts&CAMNamespace=" + Uri.EscapeDataString(connection.CamNamespace ?? "") + "&h_CAM_action=logonAs";

                // After escaping the data is plain ASCII, so the system default encoding produces
                // the same bytes as ASCII.
                byte[] bytes = Encoding.Default.GetBytes(postData);

                // ContentLength is set before GetRequestStream is opened.
                camRequest.ContentLength = bytes.Length;

                using (Stream stream = camRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                using (HttpWebResponse response = camRequest.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Every header value is scanned, and the passport is the text between
                        // "cam_passport=" and the next ';'.
                        for (int i = 0; i < response.Headers.Count; i++)
                        {
                            string token = response.Headers[i].ToString();

                            int tokenKeyPos = token.IndexOf("cam_passport=");

                            if (tokenKeyPos != -1)
                            {
                                camPassportString = token.Substring(
                                    tokenKeyPos + "cam_passport=".Length,
                                    token.IndexOf(";", tokenKeyPos) - tokenKeyPos - "cam_passport=".Length
                                    );

                                // A header that carries an empty passport value is treated as a
                                // failure; if no header mentions it the method returns "".
                                if (String.IsNullOrEmpty(camPassportString))
                                    throw new Exception("Unable to connect to Cognos Gateway URI: " + connection.CamUri + ". Check Cognos configuration.");
                            }
                        }
                    } // if
                    else if (response.StatusCode != HttpStatusCode.OK)
                        throw new Exception("HttpStatus: " + response.StatusDescription);
                } // using
            }
            return camPassportString;
        }

        // json based serialization
        public static void SerializeToBytes<T>(T item, string fileName)
        {
            // Writes item as JSON text with Json.NET, replacing any existing file. The nested
            // usings flush and close the writer chain in order.
            using (FileStream fs = File.Open(fileName, FileMode.Create))
            using (StreamWriter sw = new StreamWriter(fs))
            using (JsonWriter jw = new JsonTextWriter(sw))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(jw, item);
            }
        }
       
        // json based deserialization
        public static T DeserializeFromBytes<T>(string fileName)  
        {
            // Reads back a file written by SerializeToBytes, parsing its JSON into T.
            using (StreamReader sr = File.OpenText(fileName))
            {
                JsonSerializer serializer = new JsonSerializer();
                return (T)serializer.Deserialize(sr, typeof(T));
            }
        }

        /// <summary>
        /// Kinds returned by EvaluateDimensionQueryParameter: MDX for inline and library scripts,
        /// Subset for the subset: prefix, and Member for anything else.
        /// </summary>
        public enum QueryParameterType
        {
            MDX,
            Member,
            Subset
        }
    }
}
