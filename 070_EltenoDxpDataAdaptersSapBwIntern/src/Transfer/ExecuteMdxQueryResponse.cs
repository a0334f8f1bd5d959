/*
 * Turns the reply to an MDX query into a DataTable and writes such replies. The writing side keeps
 * a callback that emits the payload after the header byte. The reading side reads a transport
 * byte, then either builds the table cell by cell from an MdxQueryResult or deserializes a whole
 * DataTable with a restricted binder. Column types come from mapping the ABAP type code of each
 * column.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer
{
    internal class ExecuteMdxQueryResponse : Response
    {
        #region Constants

        /// <summary>
        /// Write emits this byte ahead of the payload.
        /// </summary>
        public const byte HeaderByte = 6;

        /// <summary>
        /// These values match the literals 0 and 1 that the reading constructor switches on.
        /// </summary>
        public const byte DefaultTransportType = 0;
        public const byte DotNetTranportType = 1;

        #endregion

        /// <summary>
        /// Write invokes it, so an instance built from a reader, where it stays null, cannot be
        /// written.
        /// </summary>
        private readonly Action<BinaryWriter> queryResultWriter;

        public ExecuteMdxQueryResponse(Action<BinaryWriter> queryResultWriter)
        {
            this.queryResultWriter = queryResultWriter;
        }

        /// <summary>
        /// Reads the transport byte first; the header byte that Write emits is not read here.
        /// Result is left null on the writing side.
        /// </summary>
        public ExecuteMdxQueryResponse(BinaryReader reader)
        {
            var transport = reader.ReadByte();
            switch (transport)
            {
                case 0:
                    var queryResult = new MdxQueryResult(reader);
                    Result = CreateQueryResultDataTable(queryResult);
                    break;

                case 1:
                    // The binder keeps the formatter from resolving any type outside its admitted
                    // list.
                    var formatter = new BinaryFormatter { Binder = new QueryResultBinder() };
                    Result = (DataTable)formatter.Deserialize(reader.BaseStream);
                    break;

                default:
                    // Any byte other than 0 or 1 stops parsing with an XmlException.
                    throw new XmlException("Illegal transport byte: " + transport);
            }
        }

        #region Public properties

        public DataTable Result { get; private set; }

        #endregion

        public override void Write(BinaryWriter writer)
        {
            writer.Write(ExecuteMdxQueryResponse.HeaderByte);
            queryResultWriter(writer);
        }

        /// <summary>
        /// Returns an empty table with no columns for a null result, or when both counts are zero,
        /// so callers always get a table.
        /// </summary>
        private static DataTable CreateQueryResultDataTable(MdxQueryResult queryResult)
        {
            DataTable table = new DataTable { Locale = CultureInfo.InvariantCulture };

            if (queryResult == null)
            {
                return table;
            }

            // no rows, no cols
            if ((queryResult.ColumnCount == 0) && (queryResult.RowCount == 0))
            {
                return table;
            }

            // A column with no data type is typed as String.
            foreach (MdxColumn col in queryResult.Columns)
            {
                table.Columns.Add(col.ColumnName, AbapDataTypeToDotNetType(col.DataType ?? "STRING"));
            }

            MdxCell[] cells = queryResult.Data;
            int cellIndex = 0;
            // Cells arrive row by row, and each pass of the loop takes ColumnCount cells. For
            // example, 3 columns and 6 cells give 2 rows. The cell count must be a multiple of
            // ColumnCount, or the inner loop indexes past the array.
            while (cellIndex < cells.Length)
            {
                var dataRow = table.NewRow();
                for (int columnIndex = 0; columnIndex < queryResult.ColumnCount; columnIndex++)
                {
                    MdxCell cell = cells[cellIndex++];
                    // A cell flagged empty, null or value-null becomes DBNull, whatever its Value
                    // holds.
                    if ((cell.Mask & (MdxCell.MaskValues.IsEmpty | MdxCell.MaskValues.IsNull | MdxCell.MaskValues.ValueIsNull)) != MdxCell.MaskValues.None)
                    {
                        dataRow[columnIndex] = DBNull.Value;
                    }
                    else
                    {
                        try
                        {
                            dataRow[columnIndex] = cell.Value;
                        }
                        catch (ArgumentException)
                        {
                            dataRow[columnIndex] = DBNull.Value;
                        }
                    }
                }

                table.Rows.Add(dataRow);
            }

            return table;
        }

        #region Datatype mapping functions

        /// <summary>
        /// The code is upper-cased with the invariant culture, so matching ignores case. For
        /// example, "curr" gives Decimal, and any unlisted code falls to String. A null code would
        /// throw here, which is why the caller substitutes "STRING".
        /// </summary>
        private static Type AbapDataTypeToDotNetType(String abapDataType)
        {
            switch (abapDataType.ToUpperInvariant())
            {
                case "ACCP":    // YYMM
                case "CHAR":    // CHAR
                case "CLNT":    // CLNT
                case "CUKY":    // CUKY
                case "LANG":    // LANG
                case "LCHR":    // LONG STRING
                case "LRAW":    // LONG STRING (BYTE)
                case "UNIT":    // UNIT
                case "VARC":
                case "RAW":     // BYTE
                case "RAWSTRING":
                case "STRING":
                case "SSTRING": // SSTRING
                    return typeof(String);

                case "CURR":   // CURR
                    return typeof(Decimal);

                case "DATS":    // YYYYMMDD, e.g. "20070309"
                    return typeof(String);

                case "FLTP":    // DOUBLE
                case "NUMC":    // STRING
                case "QUAN":    // QUAN
                case "DEC":  // p > 38
                    // NUMC, QUAN and DEC are all read as double here.
                    return typeof(double);

                case "DF34_RAW": // 128 bit IEEE 754-2008 binary floating-point number, internal representation
                case "DF16_RAW": //  64 bit IEEE 754-2008 binary floating-point number, internal representation
                case "DF34_SCL": // 128 bit IEEE 754-2008 decimal floating-point number with rounding scales
                case "DF16_SCL": //  64 bit IEEE 754-2008 decimal floating-point number with rounding scales
                case "DF34_DEC": // 128 bit IEEE 754-2008 decimal floating-point number
                case "DF16_DEC": //  64 bit IEEE 754-2008 decimal floating-point number
                    return typeof(String);  // We do not know the proper interpretation of this type.

                case "INT1": // 1 byte integer
                case "INT2": // 2 byte integer, integer16
                case "PREC": // 2 byte integer, precision
                    return typeof(Int16);

                case "INT4": // 4 byte integer, integer32
                    return typeof(Int32);

                case "TIMS": // HHMMSS
                    return typeof(String);

                default:
                    return typeof(String);
            }
        }

        #endregion

        /// <summary>
        /// Admits only the types of the DataTable that the ODBO provider writes for transport 1 (the
        /// table and the version it carries); any other type in the stream is refused.
        /// </summary>
        private sealed class QueryResultBinder : SerializationBinder
        {
            private static readonly Type[] AdmittedTypes = { typeof(DataTable), typeof(Version) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matching uses the full type name only, and the assembly name is ignored. A name
                // not in the list throws instead of returning null.
                return Array.Find(AdmittedTypes, type => type.FullName == typeName)
                    ?? throw new SerializationException("Unexpected type in a query result: " + typeName);
            }
        }
    }
}
