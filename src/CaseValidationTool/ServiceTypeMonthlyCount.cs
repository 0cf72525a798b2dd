using System;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// A surgical service with its validated and total case counts for one month.
    /// </summary>
    public class ServiceTypeMonthlyCount
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ValidatedCases { get; set; }
        public int TotalCases { get; set; }

        public ServiceTypeMonthlyCount(int id, string name, int validated, int total)
        {
            Id = id;
            Name = name;
            ValidatedCases = validated;
            TotalCases = total;
        }

        public override string ToString()
        {
            return String.Format("{0} ({1}/{2})", Name, ValidatedCases, TotalCases);
        }
    }
}
