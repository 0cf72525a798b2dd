namespace BrideBex.BRINS {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://careevolution.com", ConfigurationName="BRINS.IBlindedIndexRequest")]
    public interface IBlindedIndexRequest {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://careevolution.com/IBlindedIndexRequest/SubmitRecord", ReplyAction="http://careevolution.com/IBlindedIndexRequest/SubmitRecordResponse")]
        void SubmitRecord(System.Guid recordID, int priority, BrideBex.BRINS.Field[] fields);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://careevolution.com/IBlindedIndexRequest/GetLinkedRecordsByRecordID", ReplyAction="http://careevolution.com/IBlindedIndexRequest/GetLinkedRecordsByRecordIDResponse")]
        BrideBex.BRINS.RecordAndSite[] GetLinkedRecordsByRecordID(System.Guid recordID);
    }
}
