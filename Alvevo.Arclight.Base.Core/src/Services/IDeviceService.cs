/*
 * Declares one method, GetId, which returns a string identifier.
 */
namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IDeviceService
	{
        string GetId();
	}
}
