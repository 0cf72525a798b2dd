namespace BrideBex.ConnectionManagement
{
    /// <summary>
    /// A named set of the suite's connections; any connection may be null.
    /// </summary>
    public class CyvavikConnectionProfile
    {
        public string Name { get; set; }
        public CyvavikConnection MainConnection { get; set; }
        public CyvavikConnection ConfigConnection { get; set; }
        public CyvavikConnection ResearchConnection { get; set; }
        public CyvavikConfigConnectionType ConfigConnectionType { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
