namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Response codes are numbered separately from request codes, so the same value can mean
    /// different things in the two directions.
    /// </summary>
    enum ResponseHeaders : byte
    {
        // Discover all available cubes.
        DiscoverCubes = 1,
        // Open a connection.
        OpenConnection = 2,
        // Load Metadata for a given cube.
        LoadMetadata = 3,
        // Send an MDX Query to Native API.
        PrepareMdxQuery = 4,
        // Execute MDX Query.
        ExecuteMdxQuery = 5,
        // List Aliases for a cube.
        ListAliasTables = 6,
        // Give information on what db a cube is tied to. Jdbc enabled or not, db type, and time information.
        ListCubeInformation = 7,
        // Count the members in a cube and output in a stream.
        CheckOutline = 8,
        // Loads Metadata for a given cubes designated account dimension.
        LoadDesignatedAccountDimension = 9,
        // Stream containing a message to be logged.
        LogEntry = 124,
        /// <summary>
        /// False, True and Error are bare status replies rather than replies tied to a single
        /// command.
        /// </summary>
        False = 125,
        True = 126,
        Error = 127,
    }
}
