/*
 * Holds one upload log entry: transfer time, range start and end, case count and username.
 */
using System;

namespace BrideBex.TransferApp.Models
{
    class UploadLogItem
    {
        public DateTime TransferDate { get; set; }
        public DateTime RangeStart { get; set; }
        public DateTime RangeEnd { get; set; }
        public int Count { get; set; }
        public string Username { get; set; }
    }
}
