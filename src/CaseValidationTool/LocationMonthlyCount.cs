using System;

namespace BrideBex.CaseValidator
{
    /// <summary>
    /// A location (level 1-4) with its validated and total case counts for one month.
    /// </summary>
    public class LocationMonthlyCount
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SimpleName { get; set; }
        public int Validated { get; set; }
        public int Total { get; set; }
        public int Level { get; set; }

        public LocationMonthlyCount(Guid id, string name, string simpleName, int validated, int total, int level)
        {
            Id = id;
            Name = name;
            SimpleName = simpleName;
            Validated = validated;
            Total = total;
            Level = level;
        }

        /// <summary>
        /// Indented by level so the list reads as a tree.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}{1} ({2}/{3})", new String(' ', Level * 2), SimpleName, Validated, Total);
        }
    }
}
