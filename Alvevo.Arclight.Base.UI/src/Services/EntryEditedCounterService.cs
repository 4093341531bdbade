/*
 * Keeps one static, mutable list of Xamarin.Forms Entry controls that any code in the process can
 * read and change.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Services
{
    public static class EntryEditedCounterService
    {
        public static List<Entry> EditedEntry = new List<Entry>();
    }
}
