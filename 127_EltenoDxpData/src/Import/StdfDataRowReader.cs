/*
 * Reads STDF streams either row by row or in one call into a CxxTable. The constructor takes the
 * table metadata from StdfTableReader and builds one ParsedValueCursor and one column per metadata
 * column, carrying its type, properties and origin. MoveNextCore reads one value per column into
 * the cursors and then the rest of the line. TryCreateCxxRepresentation instead seeks the stream
 * back to its construction position and passes it to CxxDataTransfer.LoadSTDF. It keeps a clone of
 * the loaded table, later calls clone that kept table again, and Dispose removes it from the
 * session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import;

internal sealed partial class StdfDataRowReader : DataRowReader
{
    private readonly PartialDataLoadReport loadReport;

    private readonly Stream inputStream;

    private StdfTableReader tableReader;

    private readonly StdfTableMetadata tableMetadata;

    private readonly IList<DataValueCursor> cursors;

    private readonly IList<DataRowReaderColumn> readerColumns;

    private readonly ResultProperties resultProperties;

    private CxxTable cxxTable;

    private CxxSession session;

    /// <summary>
    /// When false, TryCreateCxxRepresentation refuses a first load, but a table kept from an
    /// earlier load is still cloned.
    /// </summary>
    private bool directCxxLoad = true;

    /// <summary>
    /// Stream position at construction, or -1 for an unseekable stream, which rules out the direct
    /// load.
    /// </summary>
    private long initialPosition = -1L;

    private int ColumnCount => tableMetadata.Columns.Count;

    internal override bool CanDisposeDataValues => true;

    public bool DirectCxxLoad
    {
        get
        {
            return directCxxLoad;
        }
        set
        {
            directCxxLoad = value;
        }
    }

    /// <summary>
    /// Returns 110 when the stream begins with a format header that parses, and 0 otherwise.
    /// </summary>
    internal static int GetFormatMatch(Stream stream)
    {
        if (!StdfTableReader.TryParseFormatHeader(new StreamReader(stream)))
        {
            return 0;
        }
        return 110;
    }

    public StdfDataRowReader(Stream inputStream, PartialDataLoadReport loadReport, DataOrigin dataOrigin)
    {
        this.inputStream = inputStream;
        this.loadReport = loadReport;
        if (this.inputStream.CanSeek)
        {
            // Recorded before the table reader is created, so a direct load can seek back to the
            // start of the data.
            initialPosition = this.inputStream.Position;
        }
        tableReader = new StdfTableReader(inputStream);
        tableMetadata = tableReader.TableMetadata;
        resultProperties = ConvertTableMetadataToResultProperties(tableMetadata);
        cursors = new List<DataValueCursor>();
        readerColumns = new List<DataRowReaderColumn>();
        for (int i = 0; i < ColumnCount; i++)
        {
            StdfColumnMetadata stdfColumnMetadata = tableMetadata.Columns[i];
            DataType dataType = MapValueTypeToDataType(stdfColumnMetadata.DataType);
            // The cursor's type follows the column's value type, so the values SetValue receives
            // later can be cast to its T.
            DataValueCursor dataValueCursor = CreateCursor(stdfColumnMetadata.DataType, this.loadReport, stdfColumnMetadata.Name);
            cursors.Add(dataValueCursor);
            DataColumnProperties dataColumnProperties = ConvertColumnMetadataToColumnProperties(stdfColumnMetadata);
            DataRowReaderColumn item = new DataRowReaderColumn(stdfColumnMetadata.Name, dataType, dataColumnProperties, dataValueCursor, ColumnOrigin.SourceColumn(stdfColumnMetadata.Name, ColumnOrigin.TryGetExternalId(dataColumnProperties), dataOrigin));
            readerColumns.Add(item);
        }
    }

    [DoNotUseOutsideAssembly]
    internal override void DisableReset()
    {
        SeekableStream.DisableSeek(inputStream);
    }

    /// <summary>
    /// Loads the whole stream through LoadSTDF, but only for a full read from the start:
    /// exclusiveStartRowIndex -1 and maxRowsThatWillBeRead ulong.MaxValue. Any other request,
    /// DirectCxxLoad off or an unseekable stream returns false with table null. A table kept from
    /// an earlier call is cloned and returned before any of these checks.
    /// </summary>
    internal override bool TryCreateCxxRepresentation(CxxSession session, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
    {
        if (cxxTable != null)
        {
            table = session.ColumnManager.CloneTable(cxxTable);
            return true;
        }
        table = null;
        if (!DirectCxxLoad)
        {
            return false;
        }
        // Pending view requests get a chance to run against an empty table before the range
        // checks.
        pendingViewRequestsManager?.RunPotentialViewRequests(0uL, () => CreateWithZeroRows(session), this, loadReport);
        if (exclusiveStartRowIndex != -1 || maxRowsThatWillBeRead != ulong.MaxValue)
        {
            return false;
        }
        if (inputStream == null || !inputStream.CanSeek || initialPosition < 0)
        {
            return false;
        }
        Stream stream = inputStream;
        // Seeks back because the table reader has already read from the stream.
        stream.Seek(initialPosition, SeekOrigin.Begin);
        long totalLength = 0L;
        try
        {
            // Length stays 0 for streams that can't report it, which selects the indeterminate
            // progress branch below.
            totalLength = stream.Length - stream.Position;
        }
        catch (NotSupportedException)
        {
        }
        PartialTableCallback partialTableCallback = null;
        if (pendingViewRequestsManager != null)
        {
            // While rows arrive, pending view requests may run against a table built from the rows
            // read so far.
            partialTableCallback = delegate(ulong rowsRead, CxxTableBuilder tableBuilder)
            {
                pendingViewRequestsManager.RunPotentialViewRequests(rowsRead, tableBuilder.BuildTableAndContinueWriting, this, loadReport);
            };
        }
        string message;
        if (totalLength > 0)
        {
            using (ProgressService.CurrentProgress.BeginSubtask(Resources.ProgressTitle_ReadingStdfData, totalLength, new BytesPercentageProgressFormatter(Resources.ProgressTitle_ReadingSbdfDataProgress)))
            {
                table = CxxDataTransfer.LoadSTDF(session, new ProgressIncrementStream(stream), partialTableCallback, out message);
            }
        }
        else
        {
            using (ProgressService.CurrentProgress.BeginSubtask(Resources.ProgressTitle_ReadingStdfData, new BytesIndeterminateProgressFormatter(Resources.ProgressTitle_ReadingSbdfDataProgressIndeterminate)))
            {
                table = CxxDataTransfer.LoadSTDF(session, new ProgressIncrementStream(stream), partialTableCallback, out message);
            }
        }
        // CxxTableId.None marks a failed load. Cancellation is checked first, then a message from
        // the loader becomes a format error, and otherwise a generic error is thrown.
        if (table.Id == CxxTableId.None)
        {
            ProgressService.CurrentProgress.CheckCancel();
            if (!string.IsNullOrEmpty(message))
            {
                throw Elteno.Dxp.Data.Formats.Stdf.Private.Robustness.FormatException(message);
            }
            throw new InvalidOperationException("Failed to import STDF data.");
        }
        this.session = session;
        // The clone lets later calls be answered without rereading the stream, and the session is
        // kept so Dispose can remove the clone.
        cxxTable = this.session.ColumnManager.CloneTable(table);
        return true;
    }

    protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
    {
        return readerColumns;
    }

    protected override ResultProperties GetResultPropertiesCore()
    {
        return resultProperties;
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing)
            {
                if (tableReader != null)
                {
                    tableReader.Dispose();
                    tableReader = null;
                }
                if (cxxTable != null)
                {
                    // Only the kept clone is removed; tables already handed to callers stay in the
                    // session.
                    session.ColumnManager.Tables.Remove(cxxTable.Id);
                    cxxTable = null;
                }
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Fills the cursors in column order. A missing value at column 0 is a clean end of input,
    /// while one at a later column means a truncated row. Example: with 3 columns, EOF before
    /// column 0 returns false and EOF before column 2 throws.
    /// </summary>
    protected override bool MoveNextCore()
    {
        if (tableReader == null)
        {
            return false;
        }
        // A reader with no columns yields no rows.
        if (tableReader.ColumnCount == 0)
        {
            return false;
        }
        for (int i = 0; i < ColumnCount; i++)
        {
            if (tableReader.ReadValue() is object value)
            {
                ((ISetValue)cursors[i]).SetValue(value);
                continue;
            }
            if (i == 0)
            {
                return false;
            }
            throw ExceptionHelper.Format("Unexpected EOF in the middle of a row.");
        }
        // Consumes the rest of the line after the last column, so the next call starts on a new
        // row.
        tableReader.ReadLine();
        return true;
    }

    protected override void ResetCore()
    {
        if (tableReader != null)
        {
            tableReader.Reset();
        }
    }

    /// <summary>
    /// Builds ParsedValueCursor&lt;T&gt; by reflection, with T the representation type of the data
    /// type mapped from valueType, and calls its three-argument constructor.
    /// </summary>
    private static DataValueCursor CreateCursor(StdfValueType valueType, PartialDataLoadReport loadReport, string columnName)
    {
        Type representationType = MapValueTypeToDataType(valueType).RepresentationType;
        return (DataValueCursor)typeof(ParsedValueCursor<>).MakeGenericType(representationType).GetConstructor(new Type[3]
        {
            typeof(StdfValueType),
            typeof(PartialDataLoadReport),
            typeof(string)
        }).Invoke(new object[3] { valueType, loadReport, columnName });
    }

    private static DataColumnProperties ConvertColumnMetadataToColumnProperties(StdfColumnMetadata metadata)
    {
        DataColumnProperties dataColumnProperties = new DataColumnProperties();
        foreach (StdfMetadataProperty assignedProperty in metadata.AssignedProperties)
        {
            dataColumnProperties.SetProperty(assignedProperty.Name, assignedProperty.Value);
        }
        return dataColumnProperties;
    }

    private static ResultProperties ConvertTableMetadataToResultProperties(StdfTableMetadata tableMetadata)
    {
        ResultProperties resultProperties = new ResultProperties();
        foreach (StdfMetadataProperty item in tableMetadata)
        {
            resultProperties.SetProperty(item.Name, item.Value);
        }
        return resultProperties;
    }

    /// <summary>
    /// A value type without a mapping throws instead of falling back to a default.
    /// </summary>
    private static DataType MapValueTypeToDataType(StdfValueType valueType)
    {
        if (valueType == StdfValueType.String)
        {
            return DataType.String;
        }
        if (valueType == StdfValueType.Int)
        {
            return DataType.Integer;
        }
        if (valueType == StdfValueType.Double)
        {
            return DataType.Real;
        }
        if (valueType == StdfValueType.Float)
        {
            return DataType.SingleReal;
        }
        if (valueType == StdfValueType.Date)
        {
            return DataType.Date;
        }
        if (valueType == StdfValueType.Time)
        {
            return DataType.Time;
        }
        if (valueType == StdfValueType.DateTime)
        {
            return DataType.DateTime;
        }
        if (valueType == StdfValueType.Decimal)
        {
            return DataType.Currency;
        }
        if (valueType == StdfValueType.Binary)
        {
            return DataType.Binary;
        }
        if (valueType == StdfValueType.Bool)
        {
            return DataType.Boolean;
        }
        if (valueType == StdfValueType.Long)
        {
            return DataType.LongInteger;
        }
        if (valueType == StdfValueType.TimeSpan)
        {
            return DataType.TimeSpan;
        }
        throw ExceptionHelper.InvalidOperation("Unknown ValueType '{0}'.", valueType);
    }
}
