namespace DeID_App
{
    /// <summary>
    /// One dictionary word with its type concept, as shown in the AIMS and CYVAVIK grids.
    /// </summary>
    public class DictionaryRow
    {
        public string DictString { get; private set; }
        public decimal StringType { get; private set; }
        public string StringTypeDescription { get; private set; }

        public DictionaryRow(string dictString, decimal stringType, string stringTypeDescription)
        {
            DictString = dictString;
            StringType = stringType;
            StringTypeDescription = stringTypeDescription;
        }
    }
}
