/*
 * Records a visitor's absence for a date as a time-management item tagged with this device's id,
 * then passes it to the repository's PostAndUpsertTimeManagementItemAsync.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class TimeManagementService : ITimeManagementService
    {
        private readonly IDeviceService _device;
        private readonly ITimeManagementRepository _timeManagementRepository;

        public TimeManagementService(IDeviceService device, ITimeManagementRepository timeManagementRepository)
        {
            _device = device;
            _timeManagementRepository = timeManagementRepository;
        }

        public async Task ReportAbsentAsync(Supplier supplier, DateTime date, string remark, int visitorId)
        {
            // The action type is the literal "absent", and the absence date is stored as
            // InTimestamp.
            var item = new WpTimeManagementItem
            {
                ActionType = "absent",
                DeviceId = _device.GetId(),
                InTimestamp = date,
                Remark = remark,
                VisitorId = visitorId,
            };
            // The call is awaited, so any exception from the repository reaches the caller of
            // ReportAbsentAsync.
            await _timeManagementRepository.PostAndUpsertTimeManagementItemAsync(supplier, item);
        }
    }
}
