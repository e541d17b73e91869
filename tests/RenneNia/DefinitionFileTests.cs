/*
 * Tests view and subset definition lookups and the parsing of dimension query parameters. Each
 * test instance gets its own temp folder, which the constructor creates and Dispose deletes
 * recursively. WriteFile places test XML or library text under that folder and returns the full
 * path.
 */
using System;
using System.IO;
using System.Xml;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class DefinitionFileTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps parallel test classes from sharing files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DefinitionFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string WriteFile(string relativePath, string text)
        {
            string path = Path.Combine(_folder, relativePath);
            // Creates subfolders such as Sales or Shared before writing the file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void FindsViewDefinitionAndItsColumns()
        {
            // The column is named "Cost Center", and the lookup below uses " costcenter", so the
            // match must ignore case and spaces.
            WriteFile("Sales/DefaultView.xml", "<File><View Name=\"Default View\"><Columns><Column Name=\"Cost Center\" /></Columns></View></File>");
            WriteFile("Shared/MonthlyView.xml", "<File><View Name=\"Monthly View\" /></File>");

            // "Default View" is expected to resolve to Sales/DefaultView.xml under the given root.
            XmlDocument view = MiscUtils.GetViewDefinitionIfExists("Sales", "Default View", _folder);
            Assert.Equal("Default View", view.DocumentElement.GetAttribute("Name"));
            Assert.NotNull(MiscUtils.GetColumnNode(view, " costcenter"));
            Assert.Null(MiscUtils.GetColumnNode(view, "Region"));

            // A view filed under another folder is found by searching the subfolders.
            Assert.NotNull(MiscUtils.GetViewDefinitionIfExists("Sales", "Monthly View", _folder));
            // A view with no file anywhere under the root yields null, not an exception.
            Assert.Null(MiscUtils.GetViewDefinitionIfExists("Sales", "Missing View", _folder));
        }

        [Fact]
        public void FindsSubsetDefinitionByWebMethodOrName()
        {
            string file = WriteFile("SystemSubsets.xml",
                "<Subsets><Subset DimName=\"Region\" Name=\"All Regions\" /><Subset DimName=\"Product\" WebMethod=\"Top Sellers\" Name=\"Top10\" /></Subsets>");

            // "allregions" must match "All Regions", so subset names match regardless of case and
            // spaces.
            Assert.NotNull(MiscUtils.GetSubsetDefinitionIfExists("Region", "allregions", file));
            // A WebMethod attribute is matched as well, and the node found is the one named Top10.
            Assert.Equal("Top10", MiscUtils.GetSubsetDefinitionIfExists("Product", "Top Sellers", file).Attributes["Name"].Value);
            // The dimension must also match: "Top Sellers" belongs to Product, so Region finds
            // nothing.
            Assert.Null(MiscUtils.GetSubsetDefinitionIfExists("Region", "Top Sellers", file));
            // A missing definition file yields null rather than throwing.
            Assert.Null(MiscUtils.GetSubsetDefinitionIfExists("Region", "All Regions", Path.Combine(_folder, "none.xml")));
        }

        [Fact]
        public void ReadsQueryParameterByItsPrefix()
        {
            MiscUtils.QueryParameterType type;

            // The prefix is stripped and MDX text comes back lower-cased. A subset name keeps its
            // case. Text with no prefix is trimmed and treated as a member.
            Assert.Equal("{[region].members}", MiscUtils.EvaluateDimensionQueryParameter("MDX:{[Region].Members}", _folder, out type));
            Assert.Equal(MiscUtils.QueryParameterType.MDX, type);
            Assert.Equal("Top Sellers", MiscUtils.EvaluateDimensionQueryParameter("subset:Top Sellers", _folder, out type));
            Assert.Equal(MiscUtils.QueryParameterType.Subset, type);
            Assert.Equal("North", MiscUtils.EvaluateDimensionQueryParameter("  North ", _folder, out type));
            Assert.Equal(MiscUtils.QueryParameterType.Member, type);
        }

        [Fact]
        public void FillsLibraryScriptParameters()
        {
            WriteFile("mylibrary.txt", "{TM1SUBSETALL([%Dim%])}");
            MiscUtils.QueryParameterType type;

            // MyLibrary is expected to resolve to mylibrary.txt. %Dim% is replaced by Region,
            // whose case is kept, while the rest of the script is lower-cased.
            Assert.Equal("{tm1subsetall([Region])}", MiscUtils.EvaluateDimensionQueryParameter("library:MyLibrary(Dim:Region)", _folder, out type));
            Assert.Equal(MiscUtils.QueryParameterType.MDX, type);
        }

        [Fact]
        public void MissingOrOutsideLibraryIsTakenAsMember()
        {
            WriteFile("outside.txt", "{[Region].Members}");
            MiscUtils.QueryParameterType type;

            Assert.Equal("library:Missing", MiscUtils.EvaluateDimensionQueryParameter("library:Missing", _folder, out type));
            Assert.Equal(MiscUtils.QueryParameterType.Member, type);
            // outside.txt lies one level above the library folder given here, so "../outside" is
            // expected to fall back to a member and return the input unchanged.
            Assert.Equal("library:../outside", MiscUtils.EvaluateDimensionQueryParameter("library:../outside", Path.Combine(_folder, "mdx"), out type));
            Assert.Equal(MiscUtils.QueryParameterType.Member, type);
        }
    }
}
