/*
 * Holds one source system's end times and errors for the import, consume and handoff stages, and
 * derives its Status from them each time CurrentStatus is read.
 */
using System;

namespace BrideBex.ImportManagerDashboard;

internal class SourceSystemDetail {

    public string InstanceName { get; set; }
    public string DestinationDatabase { get; set; }
    public DateTime? ImportEnd { get; set; }
    public DateTime? ConsumeEnd { get; set; }
    public DateTime? HandoffEnd { get; set; }
    public DateTime? DateQueued { get; set; }
    public string ImportError { get; set; }
    public string ConsumeError { get; set; }
    public string HandoffError { get; set; }

    public Status? CurrentStatus {
        get => GetStatus();
    }

    public SourceSystemDetail(string instanceName, string destinationDatabase, DateTime? importEnd, DateTime? consumeEnd, DateTime? handoffEnd, DateTime? dateQueued, string importError, string consumeError, string handoffError) {
        InstanceName = instanceName;
        DestinationDatabase = destinationDatabase;
        ImportEnd = importEnd;
        ConsumeEnd = consumeEnd;
        HandoffEnd = handoffEnd;
        DateQueued = dateQueued;
        ImportError = importError;
        ConsumeError = consumeError;
        HandoffError = handoffError;
    }

    /// <summary>
    /// The checks run in order and the first match wins. In C#, a comparison with a null date is
    /// false, which is why null end times are tested separately. For example, import on the 1st,
    /// consume on the 2nd, no handoff, no errors and nothing queued gives AwaitingHandoff. When no
    /// branch matches, for instance when ConsumeEnd equals ImportEnd, the result is null.
    /// </summary>
    private Status? GetStatus() {
        // A missing import end takes precedence even over a recorded import error.
        if(ImportEnd == null) {
            return Status.AwaitingImport;
        }
        if(ImportError != null) {
            return Status.ImportError;
        }
        if(ImportEnd > ConsumeEnd || ConsumeEnd == null) {
            return Status.AwaitingConsume;
        }
        if(ConsumeEnd > ImportEnd && (HandoffEnd < ConsumeEnd || HandoffEnd == null)) {
            if(ConsumeError != null) {
                return Status.ConsumeError;
            }else {
                if(DateQueued == null) {
                    return Status.AwaitingHandoff;
                }else {
                    return Status.QueuedForHandoff;
                }
            }
        }
        if(HandoffEnd > ConsumeEnd && ConsumeEnd > ImportEnd) {
            if(HandoffError != null) {
                return Status.HandoffError;
            }else {
                return Status.Complete;
            }
        }

        return null;
    }
}
