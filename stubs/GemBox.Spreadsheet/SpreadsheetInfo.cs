// Replacement for GemBox.Spreadsheet's SpreadsheetInfo (not the original library).
// Only holds the key it is given: this replacement has no licence logic of its own.
namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        internal static string LicenseKey { get; private set; }

        public static void SetLicense(string serialKey)
        {
            LicenseKey = serialKey;
        }
    }
}
