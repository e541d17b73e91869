/*
 * Exercises TM1ODataNet's subset and view calls. A subset is emptied, patched, copied and deleted,
 * and a view definition is written and read back. View data is read from an ad hoc definition,
 * from stored native and MDX views, and through an SQL query over a published view. Client gives
 * each test a fresh Basic login, Countries builds the ad hoc definition the data tests share, and
 * Cell picks one value from a returned view by row and column ID.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Linq;
using ESObjects;
using EvviTix.ES;
using EvviTix.ES.Managed;
using RenneNia;
using TM1RestServer;
using Xunit;

namespace Backend.Tests.ODataViews
{
    /// <summary>
    /// TM1ODataNet's subset and view calls against the TM1 REST stand-in, started for each test on a free
    /// loopback port with the shipped model.json (cube Sales over Region, Month and Measure).
    /// </summary>
    public class SubsetAndViewTests : IDisposable
    {
        private readonly RestServer _server;

        public SubsetAndViewTests()
        {
            _server = new RestServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.json"));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }

        private TM1ODataNet Client(string user = "Admin", string password = "apple")
        {
            LanguageNet language = new LanguageNet("", "Language", "en");
            TM1ODataNet client = new TM1ODataNet(language, new LoggerNet(language));
            client.SetConnection(new TM1Connection { ODATAUrl = _server.BaseUrl, AuthType = "Basic", UserName = user, Password = password });
            return client;
        }

        /// <summary>
        /// Units of the leaf regions by Jan, Feb and Q1.
        /// </summary>
        private static ESViewDefn Countries(bool suppressZeros)
        {
            // Units is fixed as a title, rows take every level-0 Region member through MDX, and
            // columns list three Month members by name. Only row zero suppression changes with the
            // argument.
            return new ESViewDefn
            {
                CubeName = "Sales",
                ViewName = "Countries",
                TitleDims = { new ESTitleDefn { Name = "Measure", Members = { "Units" } } },
                RowDims = { new ESRowDefn { Name = "Region", MDX = "{TM1FilterByLevel(TM1SubsetAll([Region]), 0)}" } },
                ColumnDims = { new ESColumnDefn { Name = "Month", Members = { "Jan", "Feb", "Q1" } } },
                SuppressZerosOnRows = suppressZeros
            };
        }

        private static object Cell(ESView view, string row, string column)
        {
            // Single throws if the row or column ID is missing or repeated, so each lookup also
            // checks that the member appears exactly once.
            return view.RowSet.Rows.Single(r => r.RowDimensions[0].ID == row).Columns.Single(c => c.ID == column).Value;
        }

        [Fact]
        public void ReplacesSavesAsAndDeletesASubset()
        {
            TM1ODataNet client = Client();
            ESSubsetDefn leaves = new ESSubsetDefn { DimName = "Region", HierarchyName = "Region", Subset = "Europe", MDX = "{[Region].[Americas].Children}" };

            // Europe is emptied, then given only an MDX definition, before SaveAs copies it to
            // Copy.
            client.TM1SubsetEmpty("Region", "Region", "Europe", false);
            client.TM1SubsetPatchByDefn(leaves);
            client.TM1SubsetSaveAs("Region", "Region", "Europe", "Copy");
            client.TM1SubsetDelete("Region", "Region", "Europe", false);

            // Copy is read after Europe is deleted, so its MDX and its size of 2 no longer depend
            // on Europe.
            ESSubsetDefn copy = client.GetSubsetDefn("Region", "Region", "Copy", false);
            Assert.Equal("{[Region].[Americas].Children}", copy.MDX);
            Assert.Equal(2, client.TM1SubsetSizeGet("Region", "Region", "Copy"));
            Assert.DoesNotContain("Europe", client.TM1DimensionSubsets("Region", "Region", true).Items.Select(i => i.ID));
        }

        [Fact]
        public void ViewDefinitionRoundTrips()
        {
            TM1ODataNet client = Client();
            client.CreateView(new ESViewDefn
            {
                CubeName = "Sales",
                ViewName = "Round",
                TitleDims = { new ESTitleDefn { Name = "Measure", Members = { "Units" } } },
                RowDims = { new ESRowDefn { Name = "Region", Subset = "Europe" } },
                ColumnDims = { new ESColumnDefn { Name = "Month", MDX = "{[Month].[Q1].Children}" } },
                SuppressZerosOnRows = true
            }, false);

            // The row dimension comes back with both its subset name and the members that subset
            // resolves to. CubeDimensions follows the cube's order, not the title, row and column
            // order the view was written in.
            ESViewDefn defn = client.GetViewDefn("Sales", "Round", 0, false);

            Assert.Equal(new[] { "Units" }, defn.TitleDims.Single().Members);
            Assert.Equal("Europe", defn.RowDims.Single().Subset);
            Assert.Equal(new[] { "France", "Germany" }, defn.RowDims.Single().Members);
            Assert.Equal("{[Month].[Q1].Children}", defn.ColumnDims.Single().MDX);
            Assert.True(defn.SuppressZerosOnRows);
            Assert.False(defn.SuppressZerosOnColumns);
            Assert.Equal(new[] { "Region", "Month", "Measure" }, defn.CubeDimensions.Select(d => d.Name));
            Assert.Contains("Round", client.TM1CubeViews("Sales", false).Items.Select(i => i.ID));
        }

        [Fact]
        public void ReadsViewDataWithAndWithoutZeroSuppression()
        {
            TM1ODataNet client = Client();

            // Without suppression all four leaf regions come back. With SuppressZerosOnRows Canada
            // drops, so its Units are zero for Jan, Feb and Q1, while France stays with a zero in
            // Feb because its Jan holds 10.
            ESView all = client.GetView(Countries(false), null);
            ESView nonZero = client.GetView(Countries(true), null);

            Assert.Equal("Month", all.RowSet.ColDims);
            Assert.Equal(new[] { "France", "Germany", "USA", "Canada" }, all.RowSet.Rows.Select(r => r.RowDimensions[0].ID));
            Assert.Equal(new[] { "France", "Germany", "USA" }, nonZero.RowSet.Rows.Select(r => r.RowDimensions[0].ID));
            Assert.Equal(10m, Cell(all, "France", "Jan"));
            Assert.Equal(0m, Cell(all, "France", "Feb"));
            Assert.Equal(5m, Cell(all, "USA", "Q1"));
            Assert.Equal(new[] { "Jan", "Feb", "Q1" }, all.RowTemplate.Columns.Select(c => c.ID));
        }

        [Fact]
        public void ReadsStoredNativeAndMdxViews()
        {
            TM1ODataNet client = Client();

            // Europe Q1 is read as a native view with rows France and Germany. Units by Region is
            // an MDX view whose rows include World and Europe.
            ESView native = client.GetNativeView("Sales", "Europe Q1", false);
            ESView mdx = client.GetNativeView("Sales", "Units by Region", false);

            Assert.Equal(20m, Cell(native, "Germany", "Jan"));
            Assert.Equal(new[] { "France", "Germany" }, native.RowSet.Rows.Select(r => r.RowDimensions[0].ID));
            Assert.Equal(35m, Cell(mdx, "World", "Q1"));
            Assert.Equal(30m, Cell(mdx, "Europe", "Q1"));
        }

        [Fact]
        public void AMissingViewHasNoDefinitionAndIsNotFound()
        {
            TM1ODataNet client = Client();

            // A missing view gives null from GetViewDefn but an ODataException with status 404
            // from GetNativeView and DeleteView, so callers must handle both forms.
            Assert.Null(client.GetViewDefn("Sales", "Nope", 0, false));
            Assert.Equal(404, Assert.Throws<ODataException>(() => client.GetNativeView("Sales", "Nope", false)).Status);
            Assert.Equal(404, Assert.Throws<ODataException>(() => client.DeleteView("Sales", "Nope", false)).Status);
        }

        [Fact]
        public void AnswersAQueryOverAPublishedView()
        {
            ESPublishedView published = new ESPublishedView { ViewDefn = Countries(true) };
            MemoryStream output = new MemoryStream();

            // The resolver maps the FROM name to the published view, and the row mapper offers
            // Region, Jan and Feb. TOP 2 keeps France and Germany, only the selected columns are
            // written, and the decimals appear as 10.0 and 20.0.
            Client().ESViewBySql("SELECT TOP 2 Region, Jan FROM [Countries]", output, name => name == "Countries" ? published : null, null,
                (view, row) => new Hashtable { ["Region"] = row.RowDimensions[0].ID, ["Jan"] = row.Columns[0].Value, ["Feb"] = row.Columns[1].Value },
                view => view.ViewDefn, null);

            Assert.Equal("[{\"Region\":\"France\",\"Jan\":10.0},{\"Region\":\"Germany\",\"Jan\":20.0}]", Encoding.UTF8.GetString(output.ToArray()));
        }
    }
}
