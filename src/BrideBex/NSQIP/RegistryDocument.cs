/*
 * Holds one document's send settings from GetMetadata and decides whether the document and each of
 * its columns should be extracted. Columns without their own entry fall back to SendUnknown.
 */
using System.Collections.Generic;

namespace BrideBex.NSQIP
{
    public class RegistryDocument
    {
        private string Name;
        private bool SendAny;
        private bool SendUnknown;
        private Dictionary<string, bool> ColumnsToExtract;
        public decimal ID { get; private set; }

        public RegistryDocument(decimal id, string name, bool sendAny, bool sendUnknown)
        {
            ID = id;
            Name = name;
            SendAny = sendAny;
            SendUnknown = sendUnknown;
            ColumnsToExtract = new Dictionary<string, bool>();
        }

        public void AddColumn(string name, bool send)
        {
            ColumnsToExtract.Add(name, send);
        }

        public bool ExtractDocument()
        {
            return SendAny;
        }

        /// <summary>
        /// A document with SendAny false gives false for every column. Otherwise a listed column
        /// returns its own flag and an unlisted one returns SendUnknown; for example, with SendAny
        /// true and SendUnknown false, an unlisted column gives false.
        /// </summary>
        public bool ExtractColumn(string name)
        {
            if (!SendAny)
                return SendAny;
            else if (ColumnsToExtract.ContainsKey(name))
                return ColumnsToExtract[name];
            else
                return SendUnknown;
        }
    }
}
