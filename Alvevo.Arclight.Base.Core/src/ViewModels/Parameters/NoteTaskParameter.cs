/*
 * Carries a note title, a user id, a visit date and a to-visit flag. VisitDate is not nullable, so
 * it is DateTime.MinValue when left unset.
 */
using System;

using Alvevo.SharedLibrary.Services;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class NoteTaskParameter
    {
        public string Title { get; set; }
        public int UserId { get; set; }
        public DateTime VisitDate { get; set; }
        public bool IsUserToVisit { get; set; }
    }
}
