/*
 * Tests FormatUtils conversions between TM1 format strings and text. They cover formatting a value
 * by a prefixed format string, parsing text or serialized dates into a TM1 double, and building
 * auto-numbered item names, including fallbacks for bad input.
 */
using System;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class FormatUtilsTests
    {
        [Fact]
        public void FormatsValuesByTheirTM1Format()
        {
            string formattedType = "";
            // After the "b:" prefix comes a .NET-style numeric format, and the ref argument
            // reports its category: "numeric" here, "percent" for 0%.
            Assert.Equal("1,234.50", FormatUtils.GetFormattedValue("b:#,##0.00", (object)1234.5, ref formattedType));
            Assert.Equal("numeric", formattedType);
            Assert.Equal("25%", FormatUtils.GetFormattedValue("b:0%", (object)0.25, ref formattedType));
            Assert.Equal("percent", formattedType);

            // Server months 'm' and minutes 'n' both survive; only the first form-feed section counts.
            double oaDate = new DateTime(2024, 1, 2, 3, 4, 0).ToOADate();
            // The time is 03:04, so "nn" must produce minutes while "mm" still gives the month 01.
            Assert.Equal("2024-01-02 03:04", FormatUtils.GetFormattedValue("c:yyyy-mm-dd hh:nn\fother", oaDate));
        }

        [Fact]
        public void ConvertsTextToTM1Values()
        {
            double value;
            Assert.True(FormatUtils.ConvertToTM1Value("12.5", out value));
            Assert.Equal(12.5, value);

            // A serialized date keeps only its day, as an OLE Automation day number.
            Assert.True(FormatUtils.ConvertToTM1Value("/Date(1704196800000)/", out value));
            Assert.Equal(new DateTime(2024, 1, 2).ToOADate(), value);
        }

        [Fact]
        public void NumbersItemsWithAutoNumberFormat()
        {
            Assert.Equal("P-007", FormatUtils.ApplyAutoNumberFormat(7, "P-{0:000}"));
            // With these arguments the fourth one, "EU", is expected to take the place of the
            // "Parent.ID-" part, giving "EU-7".
            Assert.Equal("EU-7", FormatUtils.ApplyAutoNumberFormat(7, "Parent.ID-", "", "EU"));
        }

        [Fact]
        public void UnusableInputIsReturnedRawOrRefused()
        {
            // An unparsable format falls back to the raw value's text.
            Assert.Equal("5", FormatUtils.GetFormattedValue("b:{", 5.0));
            // A null string formats to "" instead of throwing.
            Assert.Equal("", FormatUtils.GetFormattedValue("0.0", (string)null));

            double value;
            Assert.False(FormatUtils.ConvertToTM1Value("soon", out value));
        }
    }
}
