namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Each value is the first byte of a request. The numbers must match the helper, and 13 is not
    /// used.
    /// </summary>
    enum RequestHeaders : byte
    {
        // Configure Native Log.
        ConfigureLogging = 1,
        // Discover all available cubes.
        DiscoverCubes = 2,
        // Open a connection.
        OpenConnection = 3,
        // Validate a connection (changes current cube and performs simple Query on it).
        ValidateConnection = 4,
        // Load Metadata for a given cube.
        LoadMetadata = 5,
        // Send an MDX Query to Native API.
        PrepareMdxQuery = 6,
        // Execute an MDX Query
        ExecuteMdxQuery = 7,
        //Cancel an in-flight query. Activates the cancel on the API.
        CancelMdxQuery = 8,
        // List Aliases for a cube.
        ListAliasTables = 9,
        // Drop an open connection.
        DropConnection = 10,
        // Give information on what db a cube is tied to. Jdbc enabled or not, db type, and time information.
        ListCubeInformation = 11,
        // Count the members in a cube and output in a stream.
        CheckOutline = 12,
        //Loads Metadata for a given cubes designated account dimension.
        LoadDesignatedAccountDimension = 14,
        // Ask Native API if it is initialized.
        IsApiInitialized = 126,
        // Exit the daemon.
        Exit = 127,
    }
}
