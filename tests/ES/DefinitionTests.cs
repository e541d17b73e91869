/*
 * Checks two parts of the definition objects. A view definition, with a column dimension that
 * holds a subset and a member, must survive a DataContractSerializer write and read. A subset's
 * library name must turn into an MDX level filter, or be refused when the name is unknown.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using ESObjects;
using Xunit;

namespace Backend.Tests.ES
{
    public class DefinitionTests
    {
        [Fact]
        public void ViewDefinitionRoundTripsThroughTheDataContractSerializer()
        {
            // Migration packages are written with DataContractSerializer.
            TM1ViewDefn view = new TM1ViewDefn { CubeName = "Sales", ViewName = "Default", SuppressZerosOnRows = true };
            TM1ColumnDefn column = new TM1ColumnDefn { Name = "Month", Subset = "Quarters" };
            column.Members.Add("Q1");
            view.ColumnDims.Add(column);

            DataContractSerializer serializer = new DataContractSerializer(typeof(TM1ViewDefn));
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, view);
            // Rewinding is required; without it ReadObject starts at the end of the written data
            // and fails.
            stream.Position = 0;
            TM1ViewDefn copy = (TM1ViewDefn)serializer.ReadObject(stream);

            Assert.Equal("Sales", copy.CubeName);
            Assert.True(copy.SuppressZerosOnRows);
            // IsType checks that the element comes back exactly as TM1ColumnDefn and returns it
            // typed, so its subset and members can be read.
            TM1ColumnDefn copiedColumn = Assert.IsType<TM1ColumnDefn>(copy.ColumnDims[0]);
            Assert.Equal("Quarters", copiedColumn.Subset);
            Assert.Equal(new[] { "Q1" }, copiedColumn.Members);
        }

        [Fact]
        public void LibraryToMdxExpandsKnownLibrariesAndRejectsOthers()
        {
            ESSubsetDefn subset = new ESSubsetDefn { Name = "Top", DimName = "Region", Library = "Leaves" };

            // Leaves becomes a level-0 filter over the members of the Region hierarchy of the
            // Region dimension.
            Assert.Equal("{TM1FilterByLevel({[Region].[Region].Members}, 0)}", subset.LibraryToMDX());
            subset.Library = "Cousins";
            // A library name outside the known ones throws ArgumentException instead of yielding
            // MDX.
            Assert.Throws<ArgumentException>(() => subset.LibraryToMDX());
        }
    }
}
