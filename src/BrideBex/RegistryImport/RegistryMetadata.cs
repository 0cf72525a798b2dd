/*
 * Holds one registry document's extraction settings, as filled by DBAccessor.GetMetadata, and
 * answers whether the document or any of its columns is extracted.
 */
using System.Collections.Generic;

namespace BrideBex.RegistryImport
{
    internal class RegistryMetadata
    {
        public decimal ID { get; private set; }
        private string Name;
        private bool SendAny;
        private bool SendUnknown;

        protected Dictionary<string, bool> ColumnsToExtract;

        public RegistryMetadata(decimal id, string name, bool sendAny, bool sendUnknown)
        {
            this.ID = id;
            this.Name = name;
            this.SendAny = sendAny;
            this.SendUnknown = sendUnknown;
            this.ColumnsToExtract = new Dictionary<string, bool>();
        }

        public void AddColumn(string name, bool send)
        {
            ColumnsToExtract.Add(name, send);
        }

        public bool ExtractDocument()
        {
            return this.SendAny;
        }

        public bool ExtractColumn(string name)
        {
            // If SendAny is false, no column is extracted. Otherwise a listed column uses its own
            // flag and an unlisted one falls back to SendUnknown; for example, SendAny true with
            // SendUnknown false gives false for unlisted names.
            if (!this.SendAny)
                return this.SendAny;

            if (ColumnsToExtract.ContainsKey(name))
                return ColumnsToExtract[name];

            return this.SendUnknown;
        }
    }
}
