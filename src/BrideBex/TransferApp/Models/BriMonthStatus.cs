/*
 * Holds one month's Bri counts (total, not sent and sent), all set through the constructor.
 */
using System;

namespace BrideBex.TransferApp.Models
{
    class BriMonthStatus
    {
        public DateTime Month { get; set; }
        public int Total { get; set; }
        public int NotSent { get; set; }
        public int Sent { get; set; }

        public BriMonthStatus(DateTime month, int total, int notSent, int sent)
        {
            Month = month;
            Total = total;
            NotSent = notSent;
            Sent = sent;
        }
    }
}
