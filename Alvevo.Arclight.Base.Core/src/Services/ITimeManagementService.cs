using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.Services
{
    /// <summary>
    /// Reports staff attendance (absences) to the back end.
    /// </summary>
    public interface ITimeManagementService
    {
        Task ReportAbsentAsync(Supplier supplier, DateTime date, string remark, int visitorId);
    }
}
