namespace EvviTix.ES.Managed
{
    /// <summary>
    /// The context of one client request, handed through to the REST client with a query over
    /// views.
    /// </summary>
    public class RequestContextNet
    {
    }
}
