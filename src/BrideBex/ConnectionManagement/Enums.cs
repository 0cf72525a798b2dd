namespace BrideBex.ConnectionManagement
{
    /// <summary>
    /// Enumeration for connection to the database
    /// Success         = Connection to database was successful
    /// NotSet          = Connection to database was not set (null)
    /// CouldNotConnect = Could Not connect to database
    /// DoesNotHaveLogin= Login to database was incorrect
    /// NoDatabaseAccess= No database access with correct login
    /// UnspecifiedFailure = Connection to database was unsuccesful
    /// </summary>
    public enum ConnectionTestResult
    {
        Success,
        NotSet,
        CouldNotConnect,
        DoesNotHaveLogin,
        NoDatabaseAccess,
        UnspecifiedFailure
    }

    /// <summary>
    /// Enumeration for connection to the database
    /// Main = The final BrideBex database that the tool is connected to
    /// </summary>
    public enum CyvavikConnectionType
    {
        Main = 0,
        Config = 1,
        Research = 2
    }

    /// <summary>
    /// Enumeration for connection to the config database (if applicable)
    /// None = There is no Config database to which to connect
    /// Legacy = There is a legacy Config database to which to connect
    /// LegacyEpic = There is a legacy Config database designed specifically for an Epic install
    /// </summary>
    public enum CyvavikConfigConnectionType
    {
        None = 0,
        Legacy = 1,
        LegacyEpic = 2,
        ImportManager = 3
    }
}
