/*
 * Runs TM1ODataNet end to end against a local RestServer loaded with model.json. Client points a
 * TM1Connection at the server's BaseUrl, and each test drives the client and asserts on what it
 * returns. xUnit builds a new instance for every test, and with it a fresh server, then disposes
 * it afterwards, so a dimension created in one test is gone for the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESObjects;
using EvviTix.ES;
using EvviTix.ES.Managed;
using RenneNia;
using TM1RestServer;
using Xunit;

namespace Backend.Tests.OData
{
    /// <summary>
    /// TM1ODataNet against the TM1 REST stand-in, started for each test on a free loopback port with the
    /// shipped model.json.
    /// </summary>
    public class TM1ODataNetTests : IDisposable
    {
        private readonly RestServer _server;

        public TM1ODataNetTests()
        {
            // model.json is looked up in the folder of the running test assembly, so it has to be
            // copied to the build output.
            _server = new RestServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "model.json"));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }

        private TM1ODataNet Client(string user = "Admin", string password = "apple", string authType = "Basic", string camNamespace = "")
        {
            LanguageNet language = new LanguageNet("", "Language", "en");
            TM1ODataNet client = new TM1ODataNet(language, new LoggerNet(language));
            client.SetConnection(new TM1Connection { ODATAUrl = _server.BaseUrl, AuthType = authType, UserName = user, Password = password, CamNamespace = camNamespace });
            return client;
        }

        [Fact]
        public void CamUserSignsIn()
        {
            TM1ODataNet client = Client("Bob", "plum", "CAMNamespace", "LDAP");

            Assert.True(client.IsConnected(true));
            Assert.Equal("Bob", client.ActiveUser().Name);
        }

        [Fact]
        public void CreatesADimensionAndReadsItsMembersByLevelAndByMdx()
        {
            TM1ODataNet client = Client();
            // Members are keyed by ID. All is consolidated over A and B, so A and B are the
            // level-0 members, and B carries weight 2.
            Hashtable members = new Hashtable
            {
                ["All"] = new ESMember { ID = "All", Type = ESMemberType.Consolidated, Index = 1, DimensionChildren = new List<string> { "A", "B" } },
                ["A"] = new ESMember { ID = "A", Type = ESMemberType.Numeric, Index = 2, Weight = 1 },
                ["B"] = new ESMember { ID = "B", Type = ESMemberType.Numeric, Index = 3, Weight = 2 }
            };

            client.TM1DimensionCreate("Product", members);
            ESSubset leaves = client.GetSubset(new ESSubsetDefn { DimName = "Product", MDX = "{Hierarchize( TM1FilterByLevel( TM1SubsetAll( [Product]), 0 ))}" });
            // This definition names no dimension. The test expects DimName Product to come back
            // from the MDX, and MemberLevel 0 for the leaf A.
            ESSubset children = client.GetSubset(new ESSubsetDefn { MDX = "{ [Product].[All].children }", Attributes = new List<ESAttributeDefn> { new ESAttributeDefn { Name = "MemberLevel" } } });

            Assert.Equal(new[] { "A", "B" }, leaves.Members.Select(x => x.ID));
            Assert.Equal(2, leaves.Members[1].Weight);
            Assert.Equal("Product", children.DimName);
            Assert.Equal(new[] { "All", "All" }, children.Members.Select(x => x.ParentId));
            Assert.Equal(0, children.Members[0].Attributes[0].Value);
        }
    }
}
