/*
 * Carries the source and destination connections and servers for a comparison, plus a snapshot
 * flag, and always turns on OmitTrivialProperties.
 */
using ESObjects;
namespace RendaTro
{
    public class CompareArgs : Args
    {
        public Connection SourceConnection { get; set; }
        public Connection DestinationConnection { get; set; }
        public Server SourceServer { get; set; }
        public Server DestinationServer { get; set; }
        public override bool OmitTrivialProperties { get { return (true); } }
        public bool IsSnapshotComparison { get; set; }
    }
}
