namespace EvviTix.ES
{
    /// <summary>
    /// Who a piece of work is done for; the logger stamps it on every entry until it is
    /// replaced.
    /// </summary>
    public class LogInfo
    {
        public string UserName { get; set; }
        public string RequestID { get; set; }
    }
}
