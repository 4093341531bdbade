/*
 * Reads text values from the data dictionary of the first error carried by a WpException, one
 * method per fixed key. Both methods take the same path: a null-safe step to the first error's
 * data, a key check, then ToString on the stored value.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.Exceptions;

namespace Alvevo.Arclight.Base.Core.ExtensionMethods
{
    public static class WpExceptionExtensionMethods
    {
        private const string ActionInvalidCode = "action_invalid_code";

        /// <summary>
        /// The key is matched as written, including its space and capital letter.
        /// </summary>
        private const string ErrorMessageCode = "Error message";

        /// <summary>
        /// Only the first error's data is looked at; returns null when there are no errors or the
        /// key is missing.
        /// </summary>
        public static string GetActionInvalidCode(this WpException exception)
        {
            var data = exception.Errors?.FirstOrDefault()?.Data;
            if (data == null || !data.ContainsKey(ActionInvalidCode))
            {
                return null;
            }
            return data[ActionInvalidCode]?.ToString();
        }

        /// <summary>
        /// Follows the same lookup as GetActionInvalidCode, so it returns null when there are no
        /// errors, the key is missing, or the stored value is null.
        /// </summary>
        public static string GetErrorMessage(this WpException exception)
        {
            var data = exception.Errors?.FirstOrDefault()?.Data;
            if (data == null || !data.ContainsKey(ErrorMessageCode))
            {
                return null;
            }
            return data[ErrorMessageCode]?.ToString();
        }
    }
}
