/*
 * Carries one case's stored upload document and its identifying fields, as GetCaseXml fills them
 * from a row, with the case XML kept as compressed bytes.
 */
using System;

namespace BrideBex.TransferApp.Models
{
    public class UploadSnapshot
    {
        public int CyvavikInstitutionId { get; set; }
        public Guid CyvavikCaseId { get; set; }
        public Guid CyvavikPatientId { get; set; }
        public DateTime CaseTime { get; set; }
        public DateTime UploadDocCreateTime { get; set; }
        public string UploaderUsername { get; set; }
        public byte[] CompressedCaseXml { get; set; }
    }
}
