using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Type identifiers for extensions belonging to this assembly.
    /// </summary>
    [ApiVersion("2.0")]
    public abstract class DataSourceTypeIdentifiers : TypeIdentifiers
    {
        /// <summary>
        /// Only this assembly can derive from the class, so the set of identifiers stays fixed
        /// here. The public identifiers are API; changing their name strings would stop saved
        /// references from matching.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DataSourceTypeIdentifiers()
        {
        }

        /// <summary>
        /// Type identifier for the TextFileDataSource.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier TextFileDataSource = CreateEltenoTypeIdentifier("Elteno.TextFileDataSource", "Text file data source", "Data source for reading Text files.");

        /// <summary>
        /// Type identifier for the StdfFileDataSource.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier StdfFileDataSource = CreateEltenoTypeIdentifier("Elteno.StdfFileDataSource", "Stdf file data source", "Data source for reading Stdf (Elteno Text Data Format) files.");

        /// <summary>
        /// Type identifier for the InformationLinkDataSource.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier InformationLinkDataSource = CreateEltenoTypeIdentifier("Elteno.InformationLinkDataSource", "Information link data source", "Data source for reading Information links.");

        /// <summary>
        /// Type identifier for the DatabaseDataSource.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly TypeIdentifier DatabaseDataSource = CreateEltenoTypeIdentifier("Elteno.DatabaseDataSource", "Database data source", "Data source for reading databases.");

        /// <summary>
        /// Type identifier for the ShapeFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier ShapeFileDataSource = CreateEltenoTypeIdentifier("Elteno.ShapeFileDataSource", "Shape file data source", "Data source for reading shape files.");

        /// <summary>
        /// Type identifier for the DataSourceStandIn.
        /// </summary>
        internal static readonly TypeIdentifier DataSourceStandIn = CreateEltenoTypeIdentifier("Elteno.DataSourceStandIn", "DataSource Stand-in");

        /// <summary>
        /// Type identifier for the AccessFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier AccessFileDataSource = CreateEltenoTypeIdentifier("Elteno.AccessFileDataSource", "Access file data source", "Data source for reading Access files.");

        /// <summary>
        /// Type identifier for the SfsFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier SfsFileDataSource = CreateEltenoTypeIdentifier("Elteno.SfsFileDataSource", "Sfs file data source", "Data source for reading Sfs files.");

        /// <summary>
        /// Type identifier for the UdlFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier UdlFileDataSource = CreateEltenoTypeIdentifier("Elteno.UdlFileDataSource", "Udl file data source", "Data source for reading Udl files.");

        /// <summary>
        /// Type identifier for the SasFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier SasFileDataSource = CreateEltenoTypeIdentifier("Elteno.SasFileDataSource", "Sas file data source", "Data source for reading Sas files.");

        /// <summary>
        /// Type identifier for the ExcelFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier ExcelFileDataSource = CreateEltenoTypeIdentifier("Elteno.ExcelFileDataSource", "Excel file data source", "Data source for reading Excel files.");

        /// <summary>
        /// Type identifier for the DataTableDataSource.
        /// </summary>
        internal static readonly TypeIdentifier DataTableDataSource = CreateEltenoTypeIdentifier("Elteno.DataTableDataSource", "Data table data source", "Data source for internal data tables.");

        /// <summary>
        /// Type identifier for the LogFilesDataSource.
        /// </summary>
        internal static readonly TypeIdentifier LogFilesDataSource = CreateEltenoTypeIdentifier("Elteno.LogDataSource", "Log file data source", "Elteno Server log files data source.");

        /// <summary>
        /// Type identifier for the SbdfFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier SbdfFileDataSource = CreateEltenoTypeIdentifier("Elteno.SbdfFileDataSource", "Sbdf file data source", "Data source for reading Sbdf (Elteno Binary Data Format) files.");

        /// <summary>
        /// Type identifier for the GeoJsonFileDataSource.
        /// </summary>
        internal static readonly TypeIdentifier GeoJsonFileDataSource = CreateEltenoTypeIdentifier("Elteno.GeoJsonFileDataSource", "GeoJson file data source", "Data source for reading geojson files.");
    }
}
