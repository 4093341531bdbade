/*
 * Models an invoice task for the visitee, tied to InvoiceTaskExecutor through the TaskExecutor
 * attribute; its only behaviour here is conversion to a minimal WpTask for storage and upload.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Laravel.PostPayload;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Services.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Acr.UserDialogs;
using LiteDB;
using Humanizer;

namespace Alvevo.Arclight.Base.Core.Models.Tasks
{
    [TaskExecutor(typeof(InvoiceTaskExecutor))]
    public class InvoiceTask : BaseTask
    {
        /// <summary>
        /// Carries just type, customer, representative, upload and cloud flags. A null CompletedAt
        /// becomes default(DateTime), and TimestampScheduled is set only for journey-plan tasks,
        /// staying unset otherwise.
        /// </summary>
        public override WpTask ToWpTask()
        {
            var value = new WpTask(CompletedAt.GetValueOrDefault(), TaskType, VisiteeId)
            {
                TaskType = TaskType,
                CustomerUserId = VisiteeId,
                RepresentativeId = VisitorId,
                IsUploaded = IsUploaded,
                IsFromCloud = ShouldSuppressPopup,
            };
            if (IsPartOfJourneyPlan)
            {
                value.TimestampScheduled = ScheduledDate;
            }
            return value;
        }
    }
}
