/*
 * Declares three int-backed enums: two for matching identifiers and registries, and one selection
 * mode with a separate Invalid value.
 */
namespace BrideBex.STS {
    public enum MatchingIdentiferType : int {
        
        MRN = 0,
        
        SSN = 1,
    }
    
    /// <summary>
    /// Members start at 2, so a default RegistryType of zero matches no named member.
    /// </summary>
    public enum RegistryType : int {
        
        Thoracic = 2,
        
        Cardiac = 3,
    }
}

namespace BrideBex.TransferApp {

    public enum SelectionType : int {
        
        NewOnly = 0,
        
        All = 1,
        
        ReuploadOnly = 2,
        
        AllAwaiting = 3,
        
        Invalid = 255,
    }
}
