namespace BrideBex.CyvavikConceptService {
    using System.Runtime.Serialization;

    [DataContract(Name="CyvavikConceptType")]
    public partial class CyvavikConceptType {
    }

    [DataContract(Name="CyvavikInstitution")]
    public partial class CyvavikInstitution {
    }

    [DataContract(Name="CyvavikConcept")]
    public partial class CyvavikConcept {
    }
}
