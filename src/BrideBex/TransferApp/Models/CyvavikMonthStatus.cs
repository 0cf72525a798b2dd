/*
 * Holds one month's CYVAVIK case counts: total cases and those to scrub, never sent and to resend.
 * All are set once through the constructor, though the properties stay writable.
 */
using System;

namespace BrideBex.TransferApp.Models
{
    class CyvavikMonthStatus
    {
        public DateTime Month { get; set; }
        public int TotalCases { get; set; }
        public int ToScrub { get; set; }
        public int NeverSent { get; set; }
        public int ToResend { get; set; }

        public CyvavikMonthStatus(DateTime month, int totalCases, int toScrub, int neverSent, int toResend)
        {
            Month = month;
            TotalCases = totalCases;
            ToScrub = toScrub;
            NeverSent = neverSent;
            ToResend = toResend;
        }
    }
}
