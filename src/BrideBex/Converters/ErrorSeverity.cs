namespace BrideBex.Converters {
    ///<summary>
    ///Severities of bad data
    ///</summary>
    public enum ErrorSeverity {
        ///<summary>Success</summary>
        Success = 0,

        ///<summary>Warning</summary>
        Warning = 1,

        ///<summary>Error</summary>
        Error = 2,

        ///<summary>Unknown</summary>
        Unknown = 3
    }
}
