/*
 * Carries one snapshot run's server and output writers from Save into the background worker, whose
 * finally block closes the writers and disconnects the server.
 */
using System.Xml;
using RenneNia;

namespace RendaTro
{
    public class SnapshotArgs : Args
    {
        private Server _server;

        public XmlWriter SingleSnapshotWriter;

        public Server Server => _server;

        public XmlWriter SnapshotDefnWriter { get; set; }

        public string SnapshotFilename { get; set; }

        public override bool OmitTrivialProperties => false;

        /// <summary>
        /// Only a TM1Connection yields a server; any other connection leaves Server null.
        /// </summary>
        public SnapshotArgs(Connection selectedConnection)
        {
            if (selectedConnection is TM1Connection)
                _server = new TM1Server(selectedConnection as TM1Connection);
        }
    }
}
