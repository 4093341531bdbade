/*
 * Reports whether an address has the fixed catch-all prefix and domain; null returns false.
 */
using System;
namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class EmailUtil
    {
        public static bool IsPlaceholder(string email)
        {
            return email?.StartsWith("catchall+") == true && email?.EndsWith("@alvevo.com") == true;
        }
    }
}
