/*
 * Carries an email, a phone number, a flag for showing a message, and two sequences: User records
 * and UserSuppliers entries.
 */
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo;

namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class UsersParameter
    {
        public string Email { get; set; }

        public string Phone { get; set; }

        public bool ToShowMessage { get; set; }

        public IEnumerable<User> Users { get; set; }

        public IEnumerable<UserSuppliers> UserSuppliers { get; set; }
    }
}
