namespace DeID_App
{
    /// <summary>
    /// A staff name that is also a CYVAVIK word, with the type descriptions from each dictionary.
    /// </summary>
    public class MatchDictionaryRow
    {
        public string DictString { get; private set; }
        public string AimsStringType { get; private set; }
        public string CyvavikStringType { get; private set; }

        public MatchDictionaryRow(string dictString, string aimsStringType, string cyvavikStringType)
        {
            DictString = dictString;
            AimsStringType = aimsStringType;
            CyvavikStringType = cyvavikStringType;
        }
    }
}
