namespace Elteno.Dxp.Data.Adapters.Internals.GeometryData
{
    /// <summary>
    /// Parser state interface.
    /// </summary>
    internal interface IWkbParserState
    {
        /// <summary>
        /// Gets the current stream index.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Gets a value indicating whether data type are little endian.
        /// </summary>
        bool IsLittleEndian { get; }
    }
}
