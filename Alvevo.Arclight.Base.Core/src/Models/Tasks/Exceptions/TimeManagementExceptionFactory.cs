/*
 * Maps the back end's action_invalid_code string to an exception that carries a localized message.
 * The double check-in code gets its own subtype. Each other known code gets a plain
 * TimeManagementException with its own text, and anything else gets the generic error text.
 */
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Models.Tasks.Exceptions
{
    /// <summary>
    /// Turns the back end's action_invalid_code into the matching exception. An unknown or missing
    /// code gives a plain TimeManagementException, never null.
    /// </summary>
    public static class TimeManagementExceptionFactory
    {
        /// <summary>
        /// Construct compares these by exact, case-sensitive string match, so a code that differs
        /// only in case falls to the default branch.
        /// </summary>
        public const string DoubleCheckInCode = "double_check_in";
        public const string CheckInOnAbsentDayCode = "check_in_on_absent_day";
        public const string CheckInToCustomerNotInPlanCode = "check_in_to_customer_not_in_plan";
        public const string CheckOutWithoutCheckInCode = "check_out_without_check_in";
        public const string ReportAbsentForPastDateCode = "report_absent_for_past_date";

        public static TimeManagementException Construct(string actionInvalidCode)
        {
            // A null code matches no case and reaches default; a switch on a string does not throw
            // on null.
            switch (actionInvalidCode)
            {
                // Only this case returns the subtype, so a caller can tell a repeated check-in
                // apart from other refusals.
                case DoubleCheckInCode:
                    return new DoubleCheckInException(AppResource.DoubleCheckIn);
                case CheckInOnAbsentDayCode:
                    return new TimeManagementException(AppResource.CheckInOnAbsentDay);
                case CheckInToCustomerNotInPlanCode:
                    return new TimeManagementException(AppResource.CheckInToCustomerNotInPlan);
                case CheckOutWithoutCheckInCode:
                    return new TimeManagementException(AppResource.CheckOutWithoutCheckIn);
                case ReportAbsentForPastDateCode:
                    return new TimeManagementException(AppResource.ReportAbsentForPastDate);
                default:
                    return new TimeManagementException(AppResource.SomethingWentWrong);
            }
        }
    }
}
