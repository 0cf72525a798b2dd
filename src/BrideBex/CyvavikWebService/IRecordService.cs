namespace BrideBex.CyvavikWebService
{
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;


    /// <summary>
    /// IRecordService interface defines the contract for the service, specifying methods that represent operations that the service can perform.
    /// </summary>
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "https://www.research-network.example/RecordService", ConfigurationName = "CyvavikWebService.IRecordService")]
    public interface IRecordService
    {
        /// <summary>
        /// SubmitCompressedRecord
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCompressedRecord", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitCompressedRecordResponse")]
        [FaultContract(typeof(ReuploadFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCompressedRecordRe" +
            "uploadFaultFault", Name = "ReuploadFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(TimeoutFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCompressedRecordTim" +
            "eoutFaultFault", Name = "TimeoutFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(SqlFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCompressedRecordSql" +
            "FaultFault", Name = "SqlFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(UnknownFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCompressedRecordUnk" +
            "nownFaultFault", Name = "UnknownFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(DeadlockFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCompressedRecordDea" +
            "dlockFaultFault", Name = "DeadlockFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitCompressedRecordResponse SubmitCompressedRecord(SubmitCompressedRecordRequest request);
        
        /// <summary>
        /// SubmitCaseSnapshot
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseSnapshot", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseSnapshotResponse")]
        [FaultContract(typeof(ReuploadFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseSnapshotReuploadFaultFault", Name = "ReuploadFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(TimeoutFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseSnapshotTimeoutFaultFault", Name = "TimeoutFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(SqlFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseSnapshotSqlFaultFault", Name = "SqlFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(UnknownFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseSnapshotUnknownFaultFault", Name = "UnknownFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(DeadlockFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseSnapshotDeadlockFaultFault", Name = "DeadlockFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitCaseSnapshotResponse SubmitCaseSnapshot(SubmitCaseSnapshotRequest request);
        
        /// <summary>
        /// SubmitBriRecord
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitBriRecord", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitBriRecordResponse")]
        [FaultContract(typeof(ReuploadFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitBriRecordReuploadFaultFault", Name = "ReuploadFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(TimeoutFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitBriRecordTimeoutFaultFault", Name = "TimeoutFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(SqlFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitBriRecordSqlFaultFault", Name = "SqlFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(UnknownFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitBriRecordUnknownFaultFault", Name = "UnknownFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(DeadlockFault), Action = "https://www.research-network.example/RecordService/IRecordService/SubmitBriRecordDeadlockFaultFault", Name = "DeadlockFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitBriRecordResponse SubmitBriRecord(SubmitBriRecordRequest request);

        /// <summary>
        /// RequestKey
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/RequestKey", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/RequestKeyResponse")]
        [FaultContract(typeof(ReuploadFault), Action = "https://www.research-network.example/RecordService/IRecordService/RequestKeyReuploadFaultFault", Name = "ReuploadFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(TimeoutFault), Action = "https://www.research-network.example/RecordService/IRecordService/RequestKeyTimeoutFaultFault", Name = "TimeoutFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(SqlFault), Action = "https://www.research-network.example/RecordService/IRecordService/RequestKeySqlFaultFault", Name = "SqlFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(UnknownFault), Action = "https://www.research-network.example/RecordService/IRecordService/RequestKeyUnknownFaultFault", Name = "UnknownFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [FaultContract(typeof(DeadlockFault), Action = "https://www.research-network.example/RecordService/IRecordService/RequestKeyDeadlockFaultFault", Name = "DeadlockFault", Namespace = "http://schemas.datacontract.org/2004/07/CyvavikWebService")]
        [XmlSerializerFormat(SupportFaults = true)]
        RequestKeyResponse RequestKey(RequestKeyRequest request);

        /// <summary>
        /// SubmitValidation
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitValidation", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitValidationResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitValidationResponse SubmitValidation(SubmitValidationRequest request);

        /// <summary>
        /// SubmitLocations
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitLocations", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitLocationsResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitLocationsResponse SubmitLocations(SubmitLocationsRequest request);

        /// <summary>
        /// SubmitLocationTags
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitLocationTags", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitLocationTagsResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitLocationTagsResponse SubmitLocationTags(SubmitLocationTagsRequest request);

        /// <summary>
        /// SubmitCaseLocations
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseLocations", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseLocationsResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitCaseLocationsResponse SubmitCaseLocations(SubmitCaseLocationsRequest request);

        /// <summary>
        /// SubmitStaff
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitStaff", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitStaffResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitStaffResponse SubmitStaff(SubmitStaffRequest request);

        /// <summary>
        /// SubmitCaseManifest
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseManifest", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/SubmitCaseManifestResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        SubmitCaseManifestResponse SubmitCaseManifest(SubmitCaseManifestRequest request);

        /// <summary>
        /// RetrieveContent
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/RetrieveContent", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/RetrieveContentResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        RetrieveContentResponse RetrieveContent(RetrieveContentRequest request);

        /// <summary>
        /// RetrieveRegistryContent
        /// </summary>
        [OperationContract(Action = "https://www.research-network.example/RecordService/IRecordService/RetrieveRegistryContent", ReplyAction = "https://www.research-network.example/RecordService/IRecordService/RetrieveRegistryContentResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        RetrieveRegistryContentResponse RetrieveRegistryContent(RetrieveRegistryContentRequest request);
    }
}
