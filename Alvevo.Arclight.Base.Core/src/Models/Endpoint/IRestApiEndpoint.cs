namespace Alvevo.Arclight.Base.Core.Models.Endpoint
{
    /// <summary>
    /// Marks a Refit interface that RestConnectivityService may build a client for.
    /// </summary>
    public interface IRestApiEndpoint
    {
    }
}
