/*
 * Declares XML-serialized types in the service's data contract namespace: two content types that
 * carry their data as DataTables, and five fault types that declare no members here.
 */
namespace BrideBex.CyvavikWebService {
    using System.Data;
    using System.Xml.Serialization;

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/CyvavikWebService")]
    public partial class CyvavikContent {
        [XmlElement(Order=0)]
        public DataTable cyvavikConcepts { get; set; }
    }

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/CyvavikWebService")]
    public partial class CyvavikRegistryContent {
        /// <summary>
        /// The Order values put registries, then documents, then columns in the serialized element
        /// sequence, and XmlSerializer needs an Order on every element member once any one has it.
        /// </summary>
        [XmlElement(Order=0)]
        public DataTable cyvavikRegistries { get; set; }

        [XmlElement(Order=1)]
        public DataTable cyvavikRegistryDocuments { get; set; }

        [XmlElement(Order=2)]
        public DataTable cyvavikRegistryColumns { get; set; }
    }

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/CyvavikWebService")]
    public partial class ReuploadFault {
    }

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/CyvavikWebService")]
    public partial class TimeoutFault {
    }

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/CyvavikWebService")]
    public partial class SqlFault {
    }

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/CyvavikWebService")]
    public partial class UnknownFault {
    }

    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/CyvavikWebService")]
    public partial class DeadlockFault {
    }
}
