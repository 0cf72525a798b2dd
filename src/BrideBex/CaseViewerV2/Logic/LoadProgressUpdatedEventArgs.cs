using System;

namespace BrideBex.CaseViewerV2.Logic
{
    public class LoadProgressUpdatedEventArgs : EventArgs
    {
        public string CurrentElement { get; set; }
    }
}
