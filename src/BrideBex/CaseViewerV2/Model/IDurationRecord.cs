/*
 * Declares two nullable times, Time and EndTime, that implementers must let callers read and set.
 */
using System;

namespace BrideBex.CaseViewerV2.Model
{
    public interface IDurationRecord
    {
        DateTime ? Time { get; set; }
        DateTime ? EndTime { get; set; }
    }
}
