/*
 * Takes host, port, user and password from up to four arguments and falls back to local defaults
 * for any that are missing. It logs in, reads cubes, dimensions and view data through the same
 * manager, and disconnects at the end. The exit code is 1 when login fails and 0 after printing.
 */
using System;
using System.Linq;
using ESManager;
using ESObjects;
using RenneNia;

namespace ESManagerExample
{
    /// <summary>
    /// Signs in to a TM1 server over REST through ESMgrWin, lists the cubes and the first cube's dimensions, and
    /// prints the data of its first view. Arguments: host port user password.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            string port = args.Length > 1 ? args[1] : "8010";
            TM1Connection connection = new TM1Connection
            {
                ConnectionType = "TM1OData",
                ODATAUrl = "http://" + host + ":" + port + "/api/v1/",
                UserName = args.Length > 2 ? args[2] : "Admin",
                Password = args.Length > 3 ? args[3] : "apple"
            };
            ESMgrWin manager = new ESMgrWin(new ESConfig { TM1Connection = connection });
            if (!manager.Login(connection))
            {
                Console.WriteLine("Login failed.");
                return 1;
            }

            ESCubeList cubes = manager.TM1Cubes(false);
            string cube = cubes.Items[0].Name;
            Console.WriteLine("Cubes: " + string.Join(", ", cubes.Items.Select(x => x.Name)));
            Console.WriteLine("Dimensions of " + cube + ": " + string.Join(", ", manager.TM1CubeDimensions(cube).Select(x => x.Name)));

            string view = manager.TM1CubeViews(cube).Items[0].Name;
            ESView data = manager.TM1View(cube, view);
            Console.WriteLine("View " + cube + "/" + view + ":");
            // The header begins with a tab so the column names sit over the values. Each row
            // prints its values after its row-dimension names, joined by '/'.
            Console.WriteLine("\t" + string.Join("\t", data.RowTemplate.Columns.Select(x => x.Name)));
            foreach (ESRow row in data.RowSet.Rows)
                Console.WriteLine(string.Join("/", row.RowDimensions.Select(x => x.Name)) + "\t" + string.Join("\t", row.Columns.Select(x => x.Value)));
            manager.Disconnect();
            return 0;
        }
    }
}
