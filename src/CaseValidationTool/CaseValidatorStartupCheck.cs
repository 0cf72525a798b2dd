using BrideBex.ConnectionManagement;
using CaseValidationTool;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// The launcher's check, before opening the tool, that there are cases to validate.
    /// </summary>
    public static class CaseValidatorStartupCheck
    {
        /// <summary>
        /// Cases exist when the validation time periods are not empty, the same test that makes the
        /// selection view model stop early. A database error propagates to the launcher.
        /// </summary>
        public static bool AnyTimesAvailable(CyvavikConnection connection)
        {
            return new ValidationDbAccessor(connection).GetTimePeriods().Count > 0;
        }
    }
}
