/*
 * Checks that one definition, reused across three ApplyMemberSelection calls, keeps only the last
 * selection made: an MDX expression, a subset name or a member list, with the other two cleared.
 */
using ESObjects;
using Xunit;

namespace Backend.Tests.ES
{
    public class ApplyMemberSelectionTests
    {
        [Fact]
        public void SetsMdxSubsetOrADeduplicatedMemberList()
        {
            TM1DimensionDefn defn = new TM1DimensionDefn { Name = "Region", Library = "All" };
            defn.Members.Add("old");

            Module1.ApplyMemberSelection(defn, MemberSelectionMethod.MDX, "{[Region].Members}");
            Assert.Equal("{[Region].Members}", defn.MDX);
            Assert.Equal("", defn.Subset);
            Assert.Null(defn.Library);
            Assert.Empty(defn.Members);

            Module1.ApplyMemberSelection(defn, MemberSelectionMethod.SUBSET, "Europe");
            Assert.Equal("Europe", defn.Subset);
            Assert.Equal("", defn.MDX);

            // The member string is split on semicolons and each piece is trimmed of spaces and
            // quotes. Empty pieces and the repeated A are dropped, so the list is A then B.
            Module1.ApplyMemberSelection(defn, MemberSelectionMethod.MEMBERS, "'A';A;; 'B' ;");
            Assert.Equal(new[] { "A", "B" }, defn.Members);
            Assert.Equal("", defn.Subset);
        }
    }
}
