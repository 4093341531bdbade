/*
 * Checks only the shape of an address, not that it exists.
 */
using System.Text.RegularExpressions;

namespace Alvevo.SharedLibrary.Utils
{
    public class EmailValidationUtil
    {
        public static bool IsValidEmailFormat(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            return Regex.IsMatch(email, @"^[^\s]+@[^\s]+\.[^\s]+$");
        }
    }
}
