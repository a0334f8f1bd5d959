using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for visual TypeIdentifiers.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class EltenoVisualTypeIdentifiersWrapper
    {
        /// <summary>
        /// Gets TypeIdentifier for the Table class.
        /// </summary>
        public static IEltenoTypeIdentifier Table { get; private set; }

        /// <summary>
        /// Gets TypeIdentifier for the CrossTable class.
        /// </summary>
        public static IEltenoTypeIdentifier CrossTable { get; private set; }

        /// <summary>
        /// Gets TypeIdentifier for the GraphicalTable class.
        /// </summary>
        public static IEltenoTypeIdentifier GraphicalTable { get; private set; }

        /// <summary>
        /// Gets TypeIdentifier for the SummaryTable class.
        /// </summary>
        public static IEltenoTypeIdentifier SummaryTable { get; private set; }

        /// <summary>
        /// Gets TypeIdentifier for the ScatterPlot3D class.
        /// </summary>
        public static IEltenoTypeIdentifier ScatterPlot3D { get; private set; }

        /// <summary>
        /// Initializes wrapper identifiers.
        /// </summary>
        /// <param name="tableType">Table type identifier.</param>
        /// <param name="crossTableType">CrossTable type identifier.</param>
        /// <param name="graphicalTableType">GraphicalTable type identifier.</param>
        /// <param name="summaryTableType">SummaryTable type identifier.</param>
        /// <param name="scatterPlot3D">ScatterPlot3D type identifier.</param>
        public static void InitializeIdentifiers(
            IEltenoTypeIdentifier tableType,
            IEltenoTypeIdentifier crossTableType,
            IEltenoTypeIdentifier graphicalTableType,
            IEltenoTypeIdentifier summaryTableType,
            IEltenoTypeIdentifier scatterPlot3D)
        {
            // All five identifiers are stored together and stay null until this runs. Export code
            // that compares visual types must call it first.
            Table = tableType;
            CrossTable = crossTableType;
            GraphicalTable = graphicalTableType;
            SummaryTable = summaryTableType;
            ScatterPlot3D = scatterPlot3D;
        }
    }
}
