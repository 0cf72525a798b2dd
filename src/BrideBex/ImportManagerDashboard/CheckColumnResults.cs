namespace BrideBex.ImportManagerDashboard
{
    /// <summary>
    /// One file line whose column count differs from the count the instance expects.
    /// </summary>
    class CheckColumnResults
    {
        public string Line { get; set; }
        public int ActualColumns { get; set; }
        public int ExpectedColumns { get; set; }

        public CheckColumnResults(string line, int actualColumns, int expectedColumns)
        {
            this.Line = line;
            this.ActualColumns = actualColumns;
            this.ExpectedColumns = expectedColumns;
        }
    }
}
