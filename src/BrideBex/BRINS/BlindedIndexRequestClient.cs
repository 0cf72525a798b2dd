namespace BrideBex.BRINS {
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [DataContract(Name="Field", Namespace="http://careevolution.com")]
    [KnownType(typeof(DateTime))]
    public partial class Field {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }
    }

    [DataContract(Name="RecordAndSite", Namespace="http://careevolution.com")]
    public partial class RecordAndSite {
    }

    public partial class BlindedIndexRequestClient : ClientBase<IBlindedIndexRequest>, IBlindedIndexRequest {

        public BlindedIndexRequestClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public void SubmitRecord(Guid recordID, int priority, Field[] fields) {
            base.Channel.SubmitRecord(recordID, priority, fields);
        }

        public RecordAndSite[] GetLinkedRecordsByRecordID(Guid recordID) {
            return base.Channel.GetLinkedRecordsByRecordID(recordID);
        }
    }
}
