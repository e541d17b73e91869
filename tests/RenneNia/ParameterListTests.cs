/*
 * Checks how ParameterList pairs names or reflected method parameters with the values supplied for
 * them, and how its lookups match names.
 */
using System.IO;
using System.Reflection;
using System.Text;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class ParameterListTests
    {
        /// <summary>
        /// Only its signature is used: the second test reads these parameters, and the default of
        /// scope, by reflection.
        /// </summary>
        private static void Run(int count, Stream body, string scope = "all")
        {
        }

        [Fact]
        public void FindsParametersByNameOrCleanName()
        {
            var list = new ParameterList(new[] { "Cube Name", "Year" }, new object[] { "Sales" });

            // A missing value is padded with an empty string, so there is one entry per name.
            Assert.Equal(new object[] { "Sales", "" }, list.WebParams);
            Assert.Equal("Sales", list.FindParameter("cube name").ParamValue);
            Assert.Equal("Cube Name", list.FindCleanParameter("CUBE-NAME").ParamName);
            Assert.Null(list.FindParameter("Month"));
        }

        [Fact]
        public void ConvertsInputsToTheMethodsParameters()
        {
            ParameterInfo[] parameters = typeof(ParameterListTests).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static).GetParameters();
            var list = new ParameterList(parameters, new object[] { "3", new MemoryStream(Encoding.UTF8.GetBytes("rows")) });

            Assert.Equal(3, list.WebParams[0]);
            Assert.Equal("rows", new StreamReader((Stream)list.WebParams[1]).ReadToEnd());
            // The text 3 became an int, the stream passed through unchanged, and the missing third
            // value took the declared default.
            Assert.Equal("all", list.WebParams[2]);
            Assert.Equal("System.Int32", list.FindParameter("count").ParamType);

            list.MethodParams = parameters;
            // With no inputs, parameters without a default get an empty string, even the int and
            // the Stream.
            Assert.Equal(new object[] { "", "", "all" }, new ParameterList(parameters, new object[0]).WebParams);
            Assert.Equal(3, list.Count);
        }
    }
}
