/*
 * Declares tracking of a named event with a free-form key/value payload, and an asynchronous
 * Identify step that takes no arguments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public interface IAnalyticsService
    {
        void TrackEvent(string name, IDictionary<string, object> data);

        Task Identify();
    }
}
