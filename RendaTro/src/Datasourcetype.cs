using ESObjects;

namespace RendaTro
{
    /// <summary>
    /// Process data source types under the name the migrate code uses.
    /// </summary>
    public static class Datasourcetype
    {
        /// <summary>
        /// An ODBC query, whose password the server does not hand out.
        /// </summary>
        public const ESProcessDatasourceType ODBC = ESProcessDatasourceType.ODBC;
    }
}
