/*
 * Holds the entered serial numbers as plain strings, together with optional remarks.
 */
using System.Collections.Generic;

using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ViewModels.Results
{
    public class NewSerialNumberResult
    {
        public IList<string> SerialNumberItems { get; set; }
        public string Remarks { get; set; }
    }
}
