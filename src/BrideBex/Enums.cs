/*
 * Defines button availability states and log severities, both numbered from zero, with severities
 * rising from Information to Crash.
 */
namespace BrideBex {
    public enum ApplicationButtonState {
        Enabled = 0,
        MissingConnection = 1,
        InsufficientRights = 2
    }

    public enum LogEventSeverity {
        Information = 0,
        Warning = 1,
        Error = 2,
        Crash = 3
    }
}
