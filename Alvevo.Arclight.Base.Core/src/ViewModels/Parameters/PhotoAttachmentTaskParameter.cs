/*
 * Identifies a photo attachment task by user, visit date and journey plan task id, along with a
 * title and an is-user-to-visit flag.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class PhotoAttachmentTaskParameter
    {
        public PhotoAttachmentTaskParameter()
        {
        }

        public string Title { get; set; }

        public int UserId { get; set; }

        public DateTime VisitDate { get; set; }

        public bool IsUserToVisit { get; set; }

        public int JourneyPlanTaskId { get; set; }
    }
}
