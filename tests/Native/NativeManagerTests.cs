/*
 * Drives OpenManager, the native-mode TM1APINetManager, through log-in, chores, processes,
 * sandboxes, blobs, application entries, dimensions and raw handles, all against the server that
 * the model file describes. The static constructor must run before any manager exists, so that the
 * library reads the model on its first call. Create only sets the manager up; Connect also logs in
 * as admin, and most tests start from it. Call, Handle and Server reach private members by
 * reflection to get the property ids, value handles and server handle that the raw pool calls
 * need, and NewDimension builds on them. Tests change shared server state, such as deleted
 * processes and sandboxes, and their assertions expect those results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using ESManager;
using ESObjects;
using RenneNia;
using TM1APINet;
using Xunit;

namespace Backend.Tests.Native
{
    /// <summary>
    /// TM1APINetManager in native mode (connection type not "TM1OData"), set up as ESMgrWin and the
    /// desktop program set it up, against the tm1api stand-in (libtm1api.so) and its model file.
    /// The stand-in's server lives for the whole test run, so each test works on names of its own.
    /// </summary>
    public class NativeManagerTests
    {
        /// <summary>
        /// The model file and the blob written by CreatesReadsWritesAndDeletesBlobs both go under
        /// this folder.
        /// </summary>
        private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "native");
        /// <summary>
        /// Passed, with CertID "tm1adminserver", to every connection and log-in call in this class.
        /// </summary>
        private static readonly string CertFile = Path.Combine(Folder, "ssl", "applixca.pem");

        /// <summary>
        /// Writes the model file and names it to the stand-in before its first call.
        /// </summary>
        static NativeManagerTests()
        {
            // Does nothing if the folder already exists, so a second run rewrites the model in
            // place.
            Directory.CreateDirectory(Folder);
            string model = Path.Combine(Folder, "model.txt");
            // Pipe-separated records whose first field is the kind. Tests depend on these values:
            // version 11.8, server SData at /data/sdata, user admin/apple in LDAP, passport P-123,
            // Nightly running Load then Clean, Broken naming Gone (which has no process line), the
            // "}"-prefixed control chore, blob content "hello", and three Reports entries of the
            // blob, external-file and URL kinds.
            File.WriteAllLines(model, new[]
            {
                "version|11.8",
                "server|SData|/data/sdata|",
                "user|admin|apple|LDAP",
                "passport|P-123",
                "process|Load",
                "process|Clean",
                "process|Unused",
                "chore|Nightly|Load,Clean",
                "chore|}Internal|Load",
                "chore|Broken|Load,Gone",
                "blob|Notes.txt|hello",
                "sandbox|Draft",
                "entry|Reports/Q1/Notes.blob|blob|tm1://SData/blob/Notes.txt",
                "entry|Reports/Budget.xlsx|external|/files/budget.xlsx",
                "entry|Reports/Site.extr|external|http://localhost/site",
            });
            // The variable is set for the whole process, so every manager created later in the run
            // reads this model.
            Environment.SetEnvironmentVariable("TM1API_MODEL", model);

        }

        /// <summary>
        /// The manager set up for the native library, as its callers do.
        /// </summary>
        private static OpenManager Create()
        {
            // No user or password is given, so this only sets up the manager and reads the library
            // version; SetUpAsksTheLibraryForItsVersion checks that without logging in.
            return OpenManager.Create(new TM1Connection { ConnectionType = "TM1API", AdminHost = "localhost", TM1Server = "SData", CertFile = CertFile, CertID = "tm1adminserver" });
        }

        /// <summary>
        /// Logs in with the user line of the model (admin/apple in LDAP) against SData.
        /// </summary>
        private static OpenManager Connect()
        {
            OpenManager manager = Create();
            manager.TM1SystemServerConnectWithCAMNamespace("LDAP", "SData", "admin", "apple", "localhost", CertFile, "tm1adminserver");
            return manager;
        }

        /// <summary>
        /// Only the password varies, so the ESMgrWin test can try a wrong password and then the
        /// right one on the same manager.
        /// </summary>
        private static TM1Connection CamConnection(string password)
        {
            return new TM1Connection { ConnectionType = "TM1API", AuthType = "CAMNamespace", CamNamespace = "LDAP", AdminHost = "localhost", TM1Server = "SData", UserName = "admin", Password = password, CertFile = CertFile, CertID = "tm1adminserver" };
        }

        /// <summary>
        /// ESMgrWin set up for the native library, as its callers build it.
        /// </summary>
        private static ESMgrWin NewESMgrWin()
        {
            // Built with an empty password; every Login call passes its own connection.
            return new ESMgrWin(new ESConfig { TM1Connection = CamConnection(""), LanguagePath = AppDomain.CurrentDomain.BaseDirectory });
        }

        /// <summary>
        /// Calls a private member of the manager, for the property ids and values that the raw handle
        /// calls take.
        /// </summary>
        private static object Call(TM1APINetManager manager, string name, params object[] args)
        {
            // Takes the first method whose name matches and whose parameter types equal the
            // runtime types of args exactly, so each argument must have the declared type (IntPtr,
            // string, int). A null argument throws at GetType, and no match makes First throw
            // InvalidOperationException.
            MethodInfo method = typeof(TM1APINetManager).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == name && x.GetParameters().Select(p => p.ParameterType).SequenceEqual(args.Select(a => a.GetType())));
            // Static methods are invoked with a null target; the result comes back boxed.
            return method.Invoke(method.IsStatic ? null : manager, args);
        }

        /// <summary>
        /// Unboxes the result as IntPtr, for members that return handles or property ids.
        /// </summary>
        private static IntPtr Handle(TM1APINetManager manager, string name, params object[] args)
        {
            return (IntPtr)Call(manager, name, args);
        }

        private static IntPtr Server(TM1APINetManager manager)
        {
            // Reads the private server handle that the log-in stores, which registration and
            // server-level list lookups take as their parent.
            return (IntPtr)typeof(TM1APINetManager).GetField("hServer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        }

        /// <summary>
        /// Makes a dimension with the given elements and registers it.
        /// </summary>
        private static IntPtr NewDimension(OpenManager manager, IntPtr pool, string name, params string[] elements)
        {
            // The dimension exists only in the pool until it is registered.
            IntPtr dimension = manager.DimensionCreateEmpty(pool);
            // Each name is wrapped as a string value and inserted as a simple element; the type id
            // comes back as int and must be wrapped with TM1ValIndex.
            foreach (string element in elements)
                manager.ElementInsert(pool, dimension, Handle(manager, "TM1ObjectNull"), Handle(manager, "TM1ValString", pool, element), Handle(manager, "TM1ValIndex", pool, (int)Call(manager, "TM1TypeElementSimple")));
            // Registering on the server handle under the name returns the handle that later calls
            // use.
            return manager.TM1ObjectRegister(pool, Server(manager), dimension, name);
        }

        [Fact]
        public void SetUpAsksTheLibraryForItsVersion()
        {
            OpenManager manager = Create();

            // False because the connection type is "TM1API", not "TM1OData".
            Assert.False(manager.Use_OData);
            // 11 and 8 are split from the model's "version|11.8" line.
            Assert.Equal(11, manager.API_Major_Version);
            Assert.Equal(8, manager.API_Minor_Version);
        }

        [Fact]
        public void LogsInWithCamNamespaceAndReadsTheServerDirectory()
        {
            // The path comes from the server line of the model.
            Assert.Equal("/data/sdata", Connect().TM1SystemDirectoryPathGet());
        }

        [Fact]
        public void LogsInWithCamPassport()
        {
            OpenManager manager = Create();

            // P-999 is not the model's passport, so the first call throws; the second call on the
            // same manager shows that a failed attempt leaves it usable.
            Assert.Contains("is not valid", Assert.ThrowsAny<Exception>(() => manager.TM1SystemServerConnectWithCAMPassport("P-999", "SData", "localhost", CertFile, "tm1adminserver")).Message);
            manager.TM1SystemServerConnectWithCAMPassport("P-123", "SData", "localhost", CertFile, "tm1adminserver");

            Assert.Equal("/data/sdata", manager.TM1SystemDirectoryPathGet());
        }

        [Fact]
        public void ESMgrWinLogsInAfterAWrongPasswordAndLogsOut()
        {
            ESMgrWin manager = NewESMgrWin();

            // A wrong password makes Login return false rather than throw.
            Assert.False(manager.Login(CamConnection("pear")));
            Assert.True(manager.Login(CamConnection("apple")));
            // After Disconnect the same ESMgrWin must report itself disconnected and still be able
            // to log in again.
            manager.Disconnect();
            Assert.False(manager.IsConnected());
            Assert.True(manager.Login(CamConnection("apple")));
        }

        [Fact]
        public void RefusesAServerNotInTheModel()
        {
            // Nowhere has no server line in the model.
            Exception ex = Assert.ThrowsAny<Exception>(() => Create().TM1SystemServerConnectWithCAMNamespace("LDAP", "Nowhere", "admin", "apple", "localhost", CertFile, "tm1adminserver"));

            Assert.Contains("Server Nowhere is not known", ex.Message);
        }

        [Fact]
        public void ListsChoresWithoutControlObjects()
        {
            OpenManager manager = Connect();

            // Passing true includes control objects, whose names start with "}".
            Assert.DoesNotContain(manager.TM1ServerChores(false).Items, x => x.Name == "}Internal");
            Assert.Contains(manager.TM1ServerChores(true).Items, x => x.Name == "}Internal");
            Assert.Contains(manager.TM1ServerChores(false).Items, x => x.Name == "Nightly");
        }

        [Fact]
        public void ReadsAChoreDefinition()
        {
            // Processes come back in the order of the model's chore line.
            Assert.Equal(new[] { "Load", "Clean" }, Connect().TM1ChoreDefnGet("Nightly").Processes.Select(x => x.Name));
        }

        [Fact]
        public void ExecutesChoresAndReportsAFailedRun()
        {
            OpenManager manager = Connect();
            // Starting and stopping a listener on port 0 yields a loopback port that nothing
            // listens on, so any mail sent there fails.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closed.Stop();
            EmailInfo email = new EmailInfo { From = "tm1@localhost", NotifyOnFailure = true, ErrorRecipients = "ops@localhost", SMTPHost = "127.0.0.1", SMTPPort = ((IPEndPoint)closed.LocalEndpoint).Port };

            // Nightly succeeds, so NotifyOnFailure sends nothing and the closed port is never
            // reached.
            manager.ChoreExecute("Nightly", email);
            // Broken names the missing process Gone, so its run fails; the failure mail to the
            // closed port raises SmtpException, which is the sign that the failure was reported.
            Assert.ThrowsAny<SmtpException>(() => manager.ChoreExecute("Broken", email));
        }

        [Fact]
        public void ReportsAMissingChore()
        {
            Exception ex = Assert.ThrowsAny<Exception>(() => Connect().TM1ChoreExecute("Missing"));

            // The whole message is compared, not just part of it.
            Assert.Equal("Chore [Missing] was not found or could not be accessed.", ex.Message);
        }

        [Fact]
        public void CreatesAndDeletesAChore()
        {
            OpenManager manager = Connect();
            ESChoreProcess step = new ESChoreProcess { Name = "Load" };
            // Parameters carry their position and type, and their values are always strings, even
            // for the numeric one.
            step.Parameters.Add(new ESChoreProcessParam { Order = 1, Type = ChoreParamType.Numeric, Value = "5" });
            step.Parameters.Add(new ESChoreProcessParam { Order = 2, Type = ChoreParamType.String, Value = "EU" });
            // Days = 7 comes back as the Frequency string "P7DT00H00M00S" (seven days, zero hours,
            // minutes and seconds).
            ESChoreDefn defn = new ESChoreDefn { Name = "Weekly", StartTime = "2026-01-05T06:00:00Z", Days = 7, Active = true };
            defn.Processes.Add(step);

            manager.ChoreCreate(defn);
            // Creating a chore whose name is already taken throws rather than overwriting it.
            Assert.Contains("already exists", Assert.ThrowsAny<Exception>(() => manager.ChoreCreate(defn)).Message);
            ESChoreDefn read = manager.TM1ChoreDefnGet("Weekly");

            Assert.Equal("2026-01-05T06:00:00Z", read.StartTime);
            Assert.Equal("P7DT00H00M00S", read.Frequency);
            Assert.True(read.Active);
            Assert.Equal(new[] { "5", "EU" }, read.Processes.Single().Parameters.Select(x => x.Value));
            Assert.Equal(ChoreParamType.Numeric, read.Processes[0].Parameters[0].Type);
            manager.ChoreDelete("Weekly");
            // Reading a deleted chore returns null rather than throwing.
            Assert.Null(manager.TM1ChoreDefnGet("Weekly"));
        }

        [Fact]
        public void ListsTheChoresOfAProcessAndDeletesProcesses()
        {
            OpenManager manager = Connect();

            // Only Nightly runs Clean; the other chores run Load.
            Assert.Equal(new List<string> { "Nightly" }, manager.ProcessChores("Clean"));
            // Unused is in no chore, so it can be deleted, and a process that no longer exists is
            // listed with no chores.
            manager.TM1ProcessDelete("Unused");
            Assert.Empty(manager.ProcessChores("Unused"));
            // Clean cannot be deleted while Nightly runs it, and the message names that chore.
            Assert.Contains("is used by chore Nightly", Assert.ThrowsAny<Exception>(() => manager.TM1ProcessDelete("Clean")).Message);
        }

        [Fact]
        public void CreatesActivatesMergesCommitsAndDeletesSandboxes()
        {
            OpenManager manager = Connect();

            // Plan starts from nothing; Plan 2 is based on Plan.
            manager.TM1SandboxCreate("Plan", null);
            manager.TM1SandboxCreate("Plan 2", "Plan");
            // The view read fails here (no REST connection); the active sandbox is set back all the same.
            Assert.ThrowsAny<Exception>(() => manager.TM1SandboxView("Sales", "Default", false, "Plan"));
            Assert.Equal("Base", manager.TM1SandboxGetActive());
            // Base is not listed; Draft comes from the model.
            Assert.Equal(new[] { "Draft", "Plan", "Plan 2" }, manager.TM1ServerSandboxes().Select(x => x.Name));
            manager.TM1SandboxSetActive("Plan 2");
            Assert.Equal("Plan 2", manager.TM1SandboxGetActive());
            manager.TM1SandboxReset("Plan 2");
            // Merging Plan 2 into Plan leaves Plan active.
            manager.TM1SandboxMerge("Plan 2", "Plan");
            Assert.Equal("Plan", manager.TM1SandboxGetActive());
            // Committing returns the active sandbox to Base.
            manager.TM1SandboxCommit("Plan");
            Assert.Equal("Base", manager.TM1SandboxGetActive());
            manager.TM1SandboxDelete("Draft");
            // The list is empty after Draft is deleted, so the merge removed Plan 2 and the commit
            // removed Plan.
            Assert.Empty(manager.TM1ServerSandboxes());
        }

        [Fact]
        public void CreatesReadsWritesAndDeletesBlobs()
        {
            OpenManager manager = Connect();
            string file = Path.Combine(Folder, "out", "notes.txt");

            // A new blob gets a non-zero handle.
            Assert.NotEqual(IntPtr.Zero, manager.TM1BlobCreate("Fresh.txt"));
            // A new blob reads as an empty array, but a deleted one reads as null, and writing it
            // to a file throws.
            Assert.Empty(manager.TM1BlobContentGet("Fresh.txt"));
            Assert.Equal("hello", Encoding.UTF8.GetString(manager.TM1BlobContentGet("Notes.txt", 2)));
            manager.TM1BlobContentWriteToFile("Notes.txt", file);
            Assert.Equal("hello", File.ReadAllText(file));
            manager.TM1BlobDelete("Fresh.txt");
            Assert.Null(manager.TM1BlobContentGet("Fresh.txt"));
            Assert.Equal("Unable to read blob [Fresh.txt].", Assert.ThrowsAny<Exception>(() => manager.TM1BlobContentWriteToFile("Fresh.txt", file)).Message);
        }

        [Fact]
        public void WritesABlobThroughItsHandle()
        {
            OpenManager manager = Connect();
            IntPtr pool = manager.TM1ValPoolCreate();
            // The blob handle from create is opened in the pool through static members, which need
            // no manager.
            IntPtr blob = TM1APINetManager.TM1BlobOpen(pool, manager.TM1BlobCreate("Put.txt"));

            // The put returns the byte count written, here 5.
            Assert.Equal(5, TM1APINetManager.TM1BlobPut(pool, blob, 0, 5, Encoding.UTF8.GetBytes("hello")));
            // The second put starts at offset 5 and writes 6 characters through the string
            // overload, so the content becomes "hello world".
            TM1APINetManager.TM1BlobPut(pool, blob, 5, 6, " world");
            TM1APINetManager.TM1BlobClose(pool, blob);
            Assert.Equal("hello world", Encoding.UTF8.GetString(manager.TM1BlobContentGet("Put.txt")));
        }

        [Fact]
        public void ReadsAndDeletesApplicationEntries()
        {
            OpenManager manager = Connect();
            // Entries whose paths start with "Reports/" are grouped under one Reports node.
            ESApplication reports = manager.TM1ApplicationEntries().Single(x => x.Name == "Reports");

            // Names drop the extension (Budget.xlsx becomes Budget); Q1 comes from a path segment,
            // so it is a folder.
            Assert.Equal(new[] { "Q1", "Budget", "Site" }, reports.Children.Select(x => x.Name));
            // The kinds follow the entries: a path segment gives a folder, the external file gives
            // TM1External, and the http target gives TM1URL.
            Assert.Equal(new[] { "TM1Folder", "TM1External", "TM1URL" }, reports.Children.Select(x => x.ApplicationType));
            // Data holds the blob content in base64; Notes.blob under Reports/Q1 points to blob
            // Notes.txt, whose content is "hello".
            Assert.Equal("hello", Encoding.UTF8.GetString(Convert.FromBase64String(manager.TM1ApplicationDefnGet("Notes", "Reports/Q1", true).Data)));
            // A null path with false reads the top-level entry itself.
            Assert.Equal("Reports", manager.TM1ApplicationDefnGet("Reports", null, false).Name);
            // A URL is deleted by its name without the extension, but a file by its full name.
            manager.TM1ApplicationURLDelete("Reports", "Site");
            manager.TM1ApplicationFileDelete("Budget.xlsx", "Reports");
            Assert.Equal(new[] { "Q1" }, manager.TM1ServerApplications().Single(x => x.Name == "Reports").Children.Select(x => x.Name));
        }

        [Fact]
        public void CreatesChecksAndUpdatesADimension()
        {
            OpenManager manager = Connect();
            IntPtr pool = manager.TM1ValPoolCreate();
            IntPtr empty = manager.DimensionCreateEmpty(pool);

            // An empty dimension fails the check; the same dimension with two elements passes.
            Assert.False(manager.TM1DimensionCheck(pool, empty));
            IntPtr dimension = NewDimension(manager, pool, "Region", "North", "South");
            Assert.True(manager.TM1DimensionCheck(pool, dimension));
            // The update takes the whole content of the changed copy, so adding East to the copy
            // gives the original 3 elements.
            IntPtr copy = manager.TM1ObjectDuplicate(pool, dimension);
            manager.ElementInsert(pool, copy, Handle(manager, "TM1ObjectNull"), Handle(manager, "TM1ValString", pool, "East"), Handle(manager, "TM1ValIndex", pool, (int)Call(manager, "TM1TypeElementSimple")));
            manager.TM1DimensionUpdate(pool, dimension, copy);
            Assert.Equal(3, Call(manager, "TM1ObjectListCountGet", pool, dimension, Handle(manager, "TM1DimensionElements")));
            // Destroying the pool ends every value handle made in it.
            manager.TM1ValPoolDestroy(pool);
        }

        [Fact]
        public void InsertsSetsAndDeletesObjectAttributes()
        {
            OpenManager manager = Connect();
            IntPtr pool = manager.TM1ValPoolCreate();
            IntPtr dimension = NewDimension(manager, pool, "Colour", "Red", "Blue");
            IntPtr red = manager.TM1ObjectListHandleByNameGet(pool, dimension, Handle(manager, "TM1DimensionElements"), "Red");

            // The attribute is inserted on the dimension, with its type passed as a handle read
            // from a private member, and then found in the attribute list of the element Red.
            manager.TM1ObjectAttributeInsert(pool, dimension, Handle(manager, "TM1ObjectNull"), Handle(manager, "TM1ValString", pool, "Hex"), Handle(manager, "_dllTM1TypeAttributeString"));
            IntPtr hex = manager.TM1ObjectListHandleByNameGet(pool, red, Handle(manager, "TM1ObjectAttributes"), "Hex");
            manager.TM1ObjectAttributeValueSet(pool, red, hex, Handle(manager, "TM1ValString", pool, "#f00"));
            // The value is set and read through the element handle and the attribute handle; the
            // read returns the string "#f00".
            Assert.Equal("#f00", Call(manager, "TM1ObjectAttributeValueGet", pool, red, hex));
            manager.TM1ObjectAttributeDelete(pool, dimension, hex);
            // After deletion the lookup yields a zero handle, compared as long.
            Assert.Equal(0L, (long)manager.TM1ObjectListHandleByNameGet(pool, red, Handle(manager, "TM1ObjectAttributes"), "Hex"));
            manager.TM1ValPoolDestroy(pool);
        }

        [Fact]
        public void WorksWithRawHandles()
        {
            OpenManager manager = Connect();
            IntPtr pool = manager.TM1ValPoolCreate();
            IntPtr chores = Handle(manager, "TM1ServerChores");
            // Looking up "nightly" finds the chore Nightly, so name lookup ignores case.
            IntPtr nightly = manager.TM1ObjectListHandleByNameGet(pool, Server(manager), chores, "nightly");

            // The lookup also stores its handle as the last value in the pool.
            Assert.Equal((long)nightly, (long)manager.TM1ValPoolGet(pool, manager.TM1ValPoolCount(pool) - 1));
            // A duplicate registered under a new name is a chore with the same processes as the
            // original.
            manager.TM1ObjectRegister(pool, Server(manager), manager.TM1ObjectDuplicate(pool, nightly), "Nightly Copy");
            Assert.Equal(new[] { "Load", "Clean" }, manager.TM1ChoreDefnGet("Nightly Copy").Processes.Select(x => x.Name));
            manager.TM1ObjectDelete(pool, manager.TM1ObjectListHandleByNameGet(pool, Server(manager), chores, "Nightly Copy"));
            // After deletion the name no longer resolves, and the lookup returns a zero handle.
            Assert.Equal(0L, (long)manager.TM1ObjectListHandleByNameGet(pool, Server(manager), chores, "Nightly Copy"));
            manager.TM1ValPoolDestroy(pool);
            // A destroyed pool reports zero values.
            Assert.Equal(0, manager.TM1ValPoolCount(pool));
        }
    }
}
