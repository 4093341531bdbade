/*
 * Carries an accounting document's number together with its date.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class AccountingDocument
    {
        public string DocumentNumber { get; set; }
        public DateTime DocumentDate { get; set; }
    }
}
