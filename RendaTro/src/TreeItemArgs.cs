/*
 * Bundles the source and destination connections, an error slot and the running BackgroundWorker
 * for work over tree items.
 */
using System.ComponentModel;
using RenneNia;

namespace RendaTro
{
    public class TreeItemArgs : Args
    {
        public Connection SourceConnection { get; set; }

        public Connection DestinationConnection { get; set; }

        public Error Error { get; set; }

        public BackgroundWorker BackgroundWorker { get; set; }

        public override bool OmitTrivialProperties => false;
    }
}
