/*
 * Client proxy for the record service, built on WCF's ClientBase. Most operations come in two
 * forms. The first is an explicit IRecordService implementation that hands a request message to
 * the channel and returns the response message. The second is a public method that packs plain
 * arguments into that request, calls the explicit form and unwraps the result where there is one.
 * The constructors take the endpoint from configuration by default, by configuration name, or from
 * a binding and address given in code.
 */
namespace BrideBex.CyvavikWebService {
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class RecordServiceClient : ClientBase<IRecordService>, IRecordService {

        /// <summary>
        /// Uses the endpoint configured for IRecordService in the application configuration.
        /// </summary>
        public RecordServiceClient() {
        }

        public RecordServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public RecordServiceClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// Has no plain-argument overload, so it can only be called through an IRecordService
        /// reference with a ready-built request.
        /// </summary>
        SubmitCompressedRecordResponse IRecordService.SubmitCompressedRecord(SubmitCompressedRecordRequest request) {
            return base.Channel.SubmitCompressedRecord(request);
        }

        SubmitCaseSnapshotResponse IRecordService.SubmitCaseSnapshot(SubmitCaseSnapshotRequest request) {
            return base.Channel.SubmitCaseSnapshot(request);
        }

        /// <summary>
        /// Copies each argument into the request field of the same name; the response carries no
        /// data, so nothing is returned.
        /// </summary>
        public void SubmitCaseSnapshot(int cyvavikInstitutionId, string cyvavikCaseId, string cyvavikPatientId, System.DateTime caseTime, System.DateTime uploadDocCreateTime, string uploaderUsername, byte[] compressedCaseXml) {
            SubmitCaseSnapshotRequest inValue = new SubmitCaseSnapshotRequest();
            inValue.cyvavikInstitutionId = cyvavikInstitutionId;
            inValue.cyvavikCaseId = cyvavikCaseId;
            inValue.cyvavikPatientId = cyvavikPatientId;
            inValue.caseTime = caseTime;
            inValue.uploadDocCreateTime = uploadDocCreateTime;
            inValue.uploaderUsername = uploaderUsername;
            inValue.compressedCaseXml = compressedCaseXml;
            ((IRecordService)(this)).SubmitCaseSnapshot(inValue);
        }

        SubmitBriRecordResponse IRecordService.SubmitBriRecord(SubmitBriRecordRequest request) {
            return base.Channel.SubmitBriRecord(request);
        }

        /// <summary>
        /// Takes the record first and the institution id last, unlike SubmitCaseSnapshot, which
        /// starts with the institution id.
        /// </summary>
        public void SubmitBriRecord(byte[] compressedRecord, string cyvavikPatientId, int cyvavikInstitutionId) {
            SubmitBriRecordRequest inValue = new SubmitBriRecordRequest();
            inValue.compressedRecord = compressedRecord;
            inValue.cyvavikPatientId = cyvavikPatientId;
            inValue.cyvavikInstitutionId = cyvavikInstitutionId;
            ((IRecordService)(this)).SubmitBriRecord(inValue);
        }

        RequestKeyResponse IRecordService.RequestKey(RequestKeyRequest request) {
            return base.Channel.RequestKey(request);
        }

        /// <summary>
        /// Returns RequestKeyResult from the response; a null string from the service passes
        /// through unchanged.
        /// </summary>
        public string RequestKey(int cyvavikInstitutionId, byte[] exportCredential) {
            RequestKeyRequest inValue = new RequestKeyRequest();
            inValue.cyvavikInstitutionId = cyvavikInstitutionId;
            inValue.exportCredential = exportCredential;
            // Explicit interface members are reachable only through the interface, hence the cast
            // on this; the call sends the message through the channel.
            RequestKeyResponse retVal = ((IRecordService)(this)).RequestKey(inValue);
            return retVal.RequestKeyResult;
        }

        SubmitValidationResponse IRecordService.SubmitValidation(SubmitValidationRequest request) {
            return base.Channel.SubmitValidation(request);
        }

        /// <summary>
        /// The bytes go into the request as passed; nothing here compresses or checks them.
        /// </summary>
        public void SubmitValidation(byte[] compressedValidationReport) {
            SubmitValidationRequest inValue = new SubmitValidationRequest();
            inValue.compressedValidationReport = compressedValidationReport;
            ((IRecordService)(this)).SubmitValidation(inValue);
        }

        SubmitLocationsResponse IRecordService.SubmitLocations(SubmitLocationsRequest request) {
            return base.Channel.SubmitLocations(request);
        }

        public void SubmitLocations(byte[] compressedLocationReport) {
            SubmitLocationsRequest inValue = new SubmitLocationsRequest();
            inValue.compressedLocationReport = compressedLocationReport;
            ((IRecordService)(this)).SubmitLocations(inValue);
        }

        SubmitLocationTagsResponse IRecordService.SubmitLocationTags(SubmitLocationTagsRequest request) {
            return base.Channel.SubmitLocationTags(request);
        }

        public void SubmitLocationTags(byte[] compressedLocationTagReport) {
            SubmitLocationTagsRequest inValue = new SubmitLocationTagsRequest();
            inValue.compressedLocationTagReport = compressedLocationTagReport;
            ((IRecordService)(this)).SubmitLocationTags(inValue);
        }

        /// <summary>
        /// Like SubmitCompressedRecord, this has no plain-argument overload; callers build a
        /// SubmitCaseLocationsRequest themselves.
        /// </summary>
        SubmitCaseLocationsResponse IRecordService.SubmitCaseLocations(SubmitCaseLocationsRequest request) {
            return base.Channel.SubmitCaseLocations(request);
        }

        SubmitStaffResponse IRecordService.SubmitStaff(SubmitStaffRequest request) {
            return base.Channel.SubmitStaff(request);
        }

        public void SubmitStaff(byte[] compressedStaffReport) {
            SubmitStaffRequest inValue = new SubmitStaffRequest();
            inValue.compressedStaffReport = compressedStaffReport;
            ((IRecordService)(this)).SubmitStaff(inValue);
        }

        SubmitCaseManifestResponse IRecordService.SubmitCaseManifest(SubmitCaseManifestRequest request) {
            return base.Channel.SubmitCaseManifest(request);
        }

        /// <summary>
        /// Has the same shape as SubmitValidation and the other single-report submissions: one byte
        /// array goes in and no result comes back.
        /// </summary>
        public void SubmitCaseManifest(byte[] compressedCaseManifest) {
            SubmitCaseManifestRequest inValue = new SubmitCaseManifestRequest();
            inValue.compressedCaseManifest = compressedCaseManifest;
            ((IRecordService)(this)).SubmitCaseManifest(inValue);
        }

        RetrieveContentResponse IRecordService.RetrieveContent(RetrieveContentRequest request) {
            return base.Channel.RetrieveContent(request);
        }

        // Each flag asks for one part of the published content; the second asks for cyvavikConcepts.
        public CyvavikContent RetrieveContent(bool content1, bool concepts, bool content3, bool content4, bool content5, bool content6) {
            // Each flag fills the request field at the same position, content1 at Order 0 through
            // content6 at Order 5, so swapping two arguments asks for different parts.
            RetrieveContentRequest inValue = new RetrieveContentRequest();
            inValue.content1 = content1;
            inValue.concepts = concepts;
            inValue.content3 = content3;
            inValue.content4 = content4;
            inValue.content5 = content5;
            inValue.content6 = content6;
            RetrieveContentResponse retVal = ((IRecordService)(this)).RetrieveContent(inValue);
            // Returns the CyvavikContent payload itself; ContentSynchronizer reads its
            // cyvavikConcepts table.
            return retVal.RetrieveContentResult;
        }

        RetrieveRegistryContentResponse IRecordService.RetrieveRegistryContent(RetrieveRegistryContentRequest request) {
            return base.Channel.RetrieveRegistryContent(request);
        }

        /// <summary>
        /// Takes no arguments because the request message has no body members; only the response
        /// payload is returned.
        /// </summary>
        public CyvavikRegistryContent RetrieveRegistryContent() {
            RetrieveRegistryContentRequest inValue = new RetrieveRegistryContentRequest();
            RetrieveRegistryContentResponse retVal = ((IRecordService)(this)).RetrieveRegistryContent(inValue);
            return retVal.RetrieveRegistryContentResult;
        }
    }
}
