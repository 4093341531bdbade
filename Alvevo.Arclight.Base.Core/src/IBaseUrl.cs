/// <summary>
/// Provides a base URL string through a single Get call.
/// </summary>
public interface IBaseUrl
{
    string Get();
}
