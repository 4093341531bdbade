/*
 * A printer with a permission check, a connection attempt and raw byte printing, each reporting a
 * bool.
 */
using System;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Hardware
{
    public interface IPrinter
    {

        bool IsConnected { get; }

        Task<bool> EnsurePermissionsAsync();
        
        Task<bool> TryConnectAsync();

        Task<bool> PrintAsync(Byte[] bytes);
    }
}
