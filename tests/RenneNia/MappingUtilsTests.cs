/*
 * Tests MappingUtils conversion of column values between their stored form and a typed value. The
 * first argument is the text, the next two name the target and stored kinds, and the column name
 * sits in eighth position. A trailing true selects the write direction, back into the stored form.
 * Failures must name the column.
 */
using System;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class MappingUtilsTests
    {
        [Fact]
        public void ReadsColumnValuesByMappingType()
        {
            // "2*3" is evaluated as an expression and returns the double 6.0.
            Assert.Equal(6.0, MappingUtils.GetFormattedValue("2*3", "numeric", "numeric", null, null, null, null, "Amount"));
            // Any non-zero number reads as true, so 0.5 gives true.
            Assert.Equal(true, MappingUtils.GetFormattedValue("0.5", "bool", "numeric", null, null, null, null, "Active"));
            // The stored number 45293 is expected to read as 2024-01-02; the format argument then
            // renders it as text.
            Assert.Equal(new DateTime(2024, 1, 2), MappingUtils.GetFormattedValue("45293", "date", "numeric", null, null, null, null, "Day"));
            Assert.Equal("2024-01-02", MappingUtils.GetFormattedValue("45293", "string", "numeric", "yyyy-MM-dd", "date", null, null, "Day"));
        }

        [Fact]
        public void WritesColumnValuesBackInTheStoredForm()
        {
            // The "Yes,No" list supplies the true/false words. Input that is already "Yes" passes
            // through unchanged.
            Assert.Equal("Yes", MappingUtils.GetFormattedValue("true", "bool", "string", null, null, "Yes,No", "bool", "Active", true));
            Assert.Equal("Yes", MappingUtils.GetFormattedValue("Yes", "bool", "string", null, null, "Yes,No", "bool", "Active", true));
            // Assert.Equal compares boxed values here, so the result must be an int 1, not a
            // double 1.0.
            Assert.Equal(1, MappingUtils.GetFormattedValue("true", "bool", "numeric", null, null, null, null, "Active", true));
            Assert.Equal(45293.0, MappingUtils.GetFormattedValue("2024-01-02", "date", "numeric", null, null, null, null, "Day", true));
            Assert.Equal(1, MappingUtils.GetFormattedValue("1", "string", "numeric", null, "bool", null, null, "Active", true));
            Assert.Equal(1, MappingUtils.GetFormattedValue("true", "bool", "numeric", null, null, null, "bool", "Active", true));
            Assert.Equal(45293.0, MappingUtils.GetFormattedValue("2024-01-02", "string", "numeric", null, "date", null, null, "Day", true));
            // A comma decimal separator is accepted: "12,5" stores as 12.5.
            Assert.Equal(12.5, MappingUtils.GetFormattedValue("12,5", "string", "numeric", null, null, null, null, "Amount", true));
        }

        [Fact]
        public void ReadsTextAsBoolean()
        {
            Assert.True(MappingUtils.StringToBoolean("yes", "string", null));
            Assert.False(MappingUtils.StringToBoolean("no", "string", null));
            Assert.True(MappingUtils.StringToBoolean("0.5", "numeric", null));
            // With a numeric kind, text that is not a number reads as false.
            Assert.False(MappingUtils.StringToBoolean("yes", "numeric", null));
        }

        [Fact]
        public void UnconvertibleValuesThrowNamingTheColumn()
        {
            Exception numeric = Assert.Throws<Exception>(() => MappingUtils.GetFormattedValue("abc", "numeric", "numeric", null, null, null, null, "Amount"));
            // The column name appears in square brackets in the message.
            Assert.Contains("[Amount]", numeric.Message);
            Exception date = Assert.Throws<Exception>(() => MappingUtils.GetFormattedValue("soon", "date", "numeric", null, null, null, null, "Day"));
            Assert.Contains("[Day]", date.Message);
        }
    }
}
