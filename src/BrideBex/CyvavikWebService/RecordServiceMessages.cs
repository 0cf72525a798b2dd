/*
 * Message contracts for the record service, with one request and one response class per operation.
 * WCF serializes each as a wrapper element named after the operation, in the service's XML
 * namespace; the response wrapper adds "Response" to the name. Fields marked MessageBodyMember
 * become child elements of the wrapper in ascending Order. The field names are the element names,
 * so renaming a field changes the wire format. Every class has a parameterless constructor and,
 * when it has fields, a constructor that sets them all in declaration order. The client's wrappers
 * use the parameterless constructor and assign fields afterwards.
 */
namespace BrideBex.CyvavikWebService {

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCompressedRecord", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCompressedRecordRequest {
        /// <summary>
        /// Order 0 makes this the first and only child of the wrapper; byte arrays are written
        /// base64-encoded in the XML body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedRecord;

        /// <summary>
        /// Leaves compressedRecord null until it is set.
        /// </summary>
        public SubmitCompressedRecordRequest() {
        }

        /// <summary>
        /// Stores the array reference as given, so later changes to that array show up in the
        /// request.
        /// </summary>
        public SubmitCompressedRecordRequest(byte[] compressedRecord) {
            this.compressedRecord = compressedRecord;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCompressedRecordResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCompressedRecordResponse {
        /// <summary>
        /// With no body members the response wrapper is empty, which is why the matching submit
        /// returns nothing.
        /// </summary>
        public SubmitCompressedRecordResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCaseSnapshot", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCaseSnapshotRequest {
        /// <summary>
        /// Orders 0 to 6 fix the sequence of this request's seven elements, starting with the
        /// institution id and ending with the case XML bytes.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public int cyvavikInstitutionId;

        /// <summary>
        /// The case id is a string, unlike the integer institution id before it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=1)]
        public string cyvavikCaseId;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=2)]
        public string cyvavikPatientId;

        /// <summary>
        /// DateTime values are written together with their Kind, so a Utc value and a Local value
        /// with the same clock reading produce different text.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=3)]
        public System.DateTime caseTime;

        /// <summary>
        /// The same Kind rule as for caseTime applies to this second timestamp.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=4)]
        public System.DateTime uploadDocCreateTime;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=5)]
        public string uploaderUsername;

        /// <summary>
        /// Holds the case XML as the caller supplies it; this class neither compresses nor inspects
        /// it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=6)]
        public byte[] compressedCaseXml;

        /// <summary>
        /// Leaves the int at 0, the DateTimes at DateTime.MinValue and the references null until
        /// they are assigned.
        /// </summary>
        public SubmitCaseSnapshotRequest() {
        }

        /// <summary>
        /// Parameter order matches both the Order numbers and the client's public
        /// SubmitCaseSnapshot.
        /// </summary>
        public SubmitCaseSnapshotRequest(int cyvavikInstitutionId, string cyvavikCaseId, string cyvavikPatientId, System.DateTime caseTime, System.DateTime uploadDocCreateTime, string uploaderUsername, byte[] compressedCaseXml) {
            this.cyvavikInstitutionId = cyvavikInstitutionId;
            this.cyvavikCaseId = cyvavikCaseId;
            this.cyvavikPatientId = cyvavikPatientId;
            this.caseTime = caseTime;
            this.uploadDocCreateTime = uploadDocCreateTime;
            this.uploaderUsername = uploaderUsername;
            this.compressedCaseXml = compressedCaseXml;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCaseSnapshotResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCaseSnapshotResponse {
        /// <summary>
        /// Empty: the service sends no values back for a snapshot.
        /// </summary>
        public SubmitCaseSnapshotResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitBriRecord", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitBriRecordRequest {
        /// <summary>
        /// The record bytes come first here and the institution id last, the reverse of
        /// SubmitCaseSnapshotRequest's layout.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedRecord;

        /// <summary>
        /// The patient id is a string here, as in SubmitCaseSnapshotRequest, though it sits at
        /// Order 1 rather than Order 2.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=1)]
        public string cyvavikPatientId;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=2)]
        public int cyvavikInstitutionId;

        public SubmitBriRecordRequest() {
        }

        /// <summary>
        /// Parameters follow the Order numbers: record, patient id, institution id.
        /// </summary>
        public SubmitBriRecordRequest(byte[] compressedRecord, string cyvavikPatientId, int cyvavikInstitutionId) {
            this.compressedRecord = compressedRecord;
            this.cyvavikPatientId = cyvavikPatientId;
            this.cyvavikInstitutionId = cyvavikInstitutionId;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitBriRecordResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitBriRecordResponse {
        /// <summary>
        /// Has no body members, so SubmitBriRecord on the client returns void.
        /// </summary>
        public SubmitBriRecordResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RequestKey", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class RequestKeyRequest {
        /// <summary>
        /// The institution id at Order 0 and the credential bytes at Order 1 make up the whole key
        /// request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public int cyvavikInstitutionId;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=1)]
        public byte[] exportCredential;

        public RequestKeyRequest() {
        }

        /// <summary>
        /// Sets both fields in Order sequence, matching the client's RequestKey(int, byte[]).
        /// </summary>
        public RequestKeyRequest(int cyvavikInstitutionId, byte[] exportCredential) {
            this.cyvavikInstitutionId = cyvavikInstitutionId;
            this.exportCredential = exportCredential;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RequestKeyResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class RequestKeyResponse {
        /// <summary>
        /// This is the only string-typed result in these contracts; the client's RequestKey returns
        /// it unchanged.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public string RequestKeyResult;

        public RequestKeyResponse() {
        }

        /// <summary>
        /// The parameter shares the field's name, so this. is needed to assign the field rather
        /// than the parameter.
        /// </summary>
        public RequestKeyResponse(string RequestKeyResult) {
            this.RequestKeyResult = RequestKeyResult;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitValidation", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitValidationRequest {
        /// <summary>
        /// The validation report travels as one opaque byte array; its structure is not visible at
        /// this layer.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedValidationReport;

        public SubmitValidationRequest() {
        }

        public SubmitValidationRequest(byte[] compressedValidationReport) {
            this.compressedValidationReport = compressedValidationReport;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitValidationResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitValidationResponse {
        /// <summary>
        /// Empty wrapper: a validation submission returns no data.
        /// </summary>
        public SubmitValidationResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitLocations", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitLocationsRequest {
        /// <summary>
        /// A single base64-encoded body element, filled by the client's SubmitLocations.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedLocationReport;

        public SubmitLocationsRequest() {
        }

        public SubmitLocationsRequest(byte[] compressedLocationReport) {
            // Keeps the caller's array reference; no copy is made.
            this.compressedLocationReport = compressedLocationReport;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitLocationsResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitLocationsResponse {
        public SubmitLocationsResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitLocationTags", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitLocationTagsRequest {
        /// <summary>
        /// The tag report is sent separately from the location report of SubmitLocationsRequest,
        /// under its own operation wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedLocationTagReport;

        public SubmitLocationTagsRequest() {
        }

        public SubmitLocationTagsRequest(byte[] compressedLocationTagReport) {
            this.compressedLocationTagReport = compressedLocationTagReport;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitLocationTagsResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitLocationTagsResponse {
        /// <summary>
        /// Empty response wrapper for the tag submission.
        /// </summary>
        public SubmitLocationTagsResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCaseLocations", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCaseLocationsRequest {
        /// <summary>
        /// Reached only by building this request directly, because the client has no
        /// SubmitCaseLocations overload that takes plain arguments.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedCaseLocationReport;

        public SubmitCaseLocationsRequest() {
        }

        public SubmitCaseLocationsRequest(byte[] compressedCaseLocationReport) {
            this.compressedCaseLocationReport = compressedCaseLocationReport;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCaseLocationsResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCaseLocationsResponse {
        public SubmitCaseLocationsResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitStaff", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitStaffRequest {
        /// <summary>
        /// Staff data arrives as bytes the caller has already prepared; the element name on the
        /// wire is compressedStaffReport.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedStaffReport;

        public SubmitStaffRequest() {
        }

        public SubmitStaffRequest(byte[] compressedStaffReport) {
            this.compressedStaffReport = compressedStaffReport;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitStaffResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitStaffResponse {
        /// <summary>
        /// Empty: staff submissions return no data.
        /// </summary>
        public SubmitStaffResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCaseManifest", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCaseManifestRequest {
        /// <summary>
        /// Built by the client's SubmitCaseManifest from the byte array it is given, with no
        /// further processing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public byte[] compressedCaseManifest;

        public SubmitCaseManifestRequest() {
        }

        public SubmitCaseManifestRequest(byte[] compressedCaseManifest) {
            this.compressedCaseManifest = compressedCaseManifest;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SubmitCaseManifestResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class SubmitCaseManifestResponse {
        /// <summary>
        /// Empty: the service returns nothing for a manifest.
        /// </summary>
        public SubmitCaseManifestResponse() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RetrieveContent", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class RetrieveContentRequest {
        /// <summary>
        /// Six booleans at Orders 0 to 5; ContentSynchronizer asks for the concepts by setting only
        /// the second, concepts, to true.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public bool content1;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=1)]
        public bool concepts;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=2)]
        public bool content3;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=3)]
        public bool content4;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=4)]
        public bool content5;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=5)]
        public bool content6;

        /// <summary>
        /// A default-constructed request has all six flags false.
        /// </summary>
        public RetrieveContentRequest() {
        }

        /// <summary>
        /// Sets the flags in Order sequence, the same order that the client's RetrieveContent uses.
        /// </summary>
        public RetrieveContentRequest(bool content1, bool concepts, bool content3, bool content4, bool content5, bool content6) {
            this.content1 = content1;
            this.concepts = concepts;
            this.content3 = content3;
            this.content4 = content4;
            this.content5 = content5;
            this.content6 = content6;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RetrieveContentResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class RetrieveContentResponse {
        /// <summary>
        /// The whole content object returned by the service; the client's RetrieveContent hands
        /// back only this field.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public CyvavikContent RetrieveContentResult;

        public RetrieveContentResponse() {
        }

        /// <summary>
        /// Sets the single result field from the given content object.
        /// </summary>
        public RetrieveContentResponse(CyvavikContent RetrieveContentResult) {
            this.RetrieveContentResult = RetrieveContentResult;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RetrieveRegistryContent", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class RetrieveRegistryContentRequest {
        /// <summary>
        /// No body members: the request is just the empty RetrieveRegistryContent wrapper.
        /// </summary>
        public RetrieveRegistryContentRequest() {
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="RetrieveRegistryContentResponse", WrapperNamespace="https://www.research-network.example/RecordService", IsWrapped=true)]
    public partial class RetrieveRegistryContentResponse {
        /// <summary>
        /// Returned unchanged by the client's RetrieveRegistryContent.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="https://www.research-network.example/RecordService", Order=0)]
        public CyvavikRegistryContent RetrieveRegistryContentResult;

        public RetrieveRegistryContentResponse() {
        }

        public RetrieveRegistryContentResponse(CyvavikRegistryContent RetrieveRegistryContentResult) {
            // Assigns the reference; the registry content object is not copied.
            this.RetrieveRegistryContentResult = RetrieveRegistryContentResult;
        }
    }
}
