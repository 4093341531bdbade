/*
 * Measures download speed in kbps and maps such a speed to a bandwidth category.
 */
using Alvevo.Arclight.Base.Core.Enums;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface ISpeedTestService
    {
        ConnectionBandwidth GetBandwidthStatus(decimal speedInKbps);
        Task<decimal> GetDownloadSpeedInKbpsAsync();
    }
}
