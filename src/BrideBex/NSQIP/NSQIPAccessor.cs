namespace BrideBex.NSQIP
{
    /// <summary>
    /// Identifier types the NSQIP import stores with its cases (Registry_AddNewCase).
    /// </summary>
    static class NSQIPAccessor
    {
        public enum RegistryPatientIDType : int
        {
            NSQIP = 0,
        }
    }
}
