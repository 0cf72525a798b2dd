using System.Runtime.Serialization;

namespace BrideBex.EpicMappingUtility {
    /// <summary>
    /// A concept type from the published feed (appSettings ConceptTypesUrl), read with DataContractJsonSerializer.
    /// </summary>
    [DataContract]
    public class CyvavikConceptType {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// A concept from the published feed (appSettings ConceptsUrl), read with DataContractJsonSerializer.
    /// </summary>
    [DataContract]
    public class CyvavikConcept : Data.ISearchable {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int TypeId { get; set; }
        [DataMember]
        public string TypeName { get; set; }
        [DataMember]
        public string Definition { get; set; }

        public int GetTypeId() {
            return TypeId;
        }

        public string GetSearchField() {
            return Name;
        }
    }
}
