/*
 * Event data passed between the case viewer's views: a clicked point, a clicked chart label, a
 * step back, and requests to open one case or a list of cases.
 */
using BrideBex.CaseViewerV2.Model;
using System;
using System.Collections.Generic;

namespace BrideBex.CaseViewerV2.View
{
    public class DataPointClickedEventArgs : EventArgs
    {
        public object RecordClicked { get; set; }

        public object RecordExiting { get; set; }
    }

    public class ChartLabelClickedEventArgs : EventArgs
    {
        public List<GenericRecord> ListClicked { get; set; }

        public bool Append { get; set; }
    }

    public class HistoryBackEventArgs : EventArgs
    {
        public object PreviousObject { get; set; }
    }

    public class CaseRequestedEventArgs : EventArgs
    {
        public CaseSearchResult Case { get; set; }
    }

    public class CaseListRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Filled by ReadCaseList, which throws rather than return an empty list.
        /// </summary>
        public List<Guid> CaseList { get; set; }
    }
}
