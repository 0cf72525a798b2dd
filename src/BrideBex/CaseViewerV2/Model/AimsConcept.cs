namespace BrideBex.CaseViewerV2.Model
{
    /// <summary>
    /// Maps the variable id (number) to the variable name
    /// </summary>
    public class AimsConcept
    {
        /// <summary>
        /// Both the id and the name are held as strings, so ids compare as text.
        /// </summary>
        public string VariableId { get; set; }
        public string VariableName { get; set; }
    }
}
