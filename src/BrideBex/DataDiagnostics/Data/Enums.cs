/*
 * Lists the attestation choices for a diagnostic and the kinds of result it can have. Every
 * member's numeric value is set explicitly.
 */
namespace BrideBex.DataDiagnostics.Data {
    public enum DiagnosticAttestationType {
        Accurate = 0,
        NotAccurate = 1,
        NotContributing = 2
    }

    public enum ResultType {
        Failed = 0,
        FailedLowPriority = 1,
        Warning = 2,
        NotRun = 3,
        Passed = 4,
        Info = 5,
        NotLoaded = 6
    }
}
