/*
 * Holds one month's row of the upload preview: the month, its case count, and its earliest and
 * latest case dates.
 */
using CareEvolution.Configuration;
using CareEvolution.Encryption;
using BrideBex.Helpers;
using BrideBex.TransferApp.Models;
using Spicy.Standardization;
using Spicy.Standardization.Configuration;
using System;

namespace BrideBex.TransferApp
{
	public class PreviewMonth
	{
		public DateTime Month { get; set; }
		public int CaseCount { get; set; }
		public DateTime EarliestDate { get; set; }
		public DateTime LatestDate { get; set; }

		/// <summary>
		/// Shows both dates in the current culture's short date format, joined by "to".
		/// </summary>
		public string DateRangeDisplay => string.Format( "{0:d} to {1:d}", EarliestDate, LatestDate );
	}
}
