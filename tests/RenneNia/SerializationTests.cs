/*
 * Round-trips a TM1Connection through MiscUtils' file save and load, including its password, and
 * checks that ParameterList.Clone copies deeply.
 */
using System;
using System.IO;
using RenneNia;
using Xunit;

namespace Backend.Tests.RenneNia
{
    public class SerializationTests
    {
        [Fact]
        public void SavesAndLoadsJsonFile()
        {
            // A fresh GUID name keeps runs from sharing a file, and the finally block removes it
            // even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            try
            {
                MiscUtils.SerializeToBytes(new TM1Connection { TM1Server = "Planning", Password = "apple" }, file);
                TM1Connection loaded = MiscUtils.DeserializeFromBytes<TM1Connection>(file);

                Assert.Equal("Planning", loaded.TM1Server);
                Assert.Equal("apple", loaded.Password);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LoadingMissingJsonFileThrows()
        {
            // Loading a path that was never written surfaces the file system's
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => MiscUtils.DeserializeFromBytes<TM1Connection>(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json")));
        }

        [Fact]
        public void CloneMakesDeepCopyOfSerializableObjects()
        {
            var list = new ParameterList(new[] { "Year" }, new object[] { "2024" });
            ParameterList copy = list.Clone();

            // Changing the clone's parameter must leave the original's value in place, which a
            // shallow copy sharing the Parameter objects would not do.
            copy[0].ParamValue = "2025";
            Assert.Equal("2024", list[0].ParamValue);
            Assert.Equal("Year", copy[0].ParamName);
        }
    }
}
