/*
 * Turns delimited text streams into column schemas and typed cell values. GuessSchema copies the
 * access settings onto an import text reader, lets the reader rerun its header and type guessing,
 * and yields one schema per detected field. ReadData instead fixes each column's type from the
 * table metadata, keyed by name or by position. It then walks rows and cells, converting each
 * value to the metadata's runtime type, writing it to the result writer in reading order, and
 * returning the number of rows read. Both read through a stream wrapped by
 * SeekableStream.MakeSeekable.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Elteno.Dxp.Data.Access
{
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class AdapterTextDataReader : ITextDataReader
    {
        /// <summary>
        /// The body is an iterator, so nothing is read until the caller enumerates. The reader is
        /// disposed when enumeration finishes or the enumerator is disposed, so textDataStream must
        /// stay open until then.
        /// </summary>
        public IEnumerable<DataColumnSchema> GuessSchema(Stream textDataStream, DataAccessTextDataReaderSettings settings)
        {
            var textDataReaderSettings = new Import.TextDataReaderSettings();
            textDataReaderSettings.MinimumFieldCount = settings.MinimumFieldCount;
            textDataReaderSettings.Separator = settings.Separator;
            textDataReaderSettings.AddColumnNameRow(settings.ColumnNameRow);
            textDataReaderSettings.AllowNewlinesInQuotedFields = settings.AllowNewLinesInQuotedFields;
            textDataReaderSettings.CultureName = settings.CultureName;
            textDataReaderSettings.CodePage = settings.CodePage;

            using (var seekableStream = SeekableStream.MakeSeekable(textDataStream, "atdr"))
            using (var textDataReader = new Import.TextDataReader(seekableStream, textDataReaderSettings, false))
            {
                // Reruns the reader's guessing from the header stage against the seekable stream,
                // so FieldCount, GetName and GetDataType reflect the settings copied above.
                textDataReader.ReiterateHeuristics(seekableStream, ResetLevel.GuessHeaders, true, false);

                // One generator is shared by the whole loop, so each header name is made unique
                // against the names created for earlier columns.
                var nameGenerator = new UniqueNameGenerator(null);
                for (var col = 0; col < textDataReader.FieldCount; col++)
                {
                    var name = nameGenerator.CreateUniqueName(textDataReader.GetName(col));
                    var type = textDataReader.GetDataType(col).DataValueType;
                    var schema = new MutableDataColumnSchema(name, type);
                    // The display name is the generated unique name, not the raw header text.
                    schema.DisplayName = name;
                    yield return schema.AsImmutable();
                }
            }
        }

        /// <summary>
        /// Writes one AddValue per matched cell, row by row in column order. Cancellation is
        /// checked after each completed row, so a cancelled read throws with the writer already
        /// holding the rows before it.
        /// </summary>
        public DataReaderResult ReadData(Stream textDataStream, DataAccessTextDataReaderSettings settings, StdfTableMetadata tableMetadata, SbdfTableWriter resultWriter,
            CancellationToken cancellationToken)
        {
            var dataReaderSettings = new Import.TextDataReaderSettings();

            // Forcing each column's type makes the reader return values typed as the metadata
            // expects instead of guessed. With MapDataOnColumnNames the type is keyed by column
            // name; otherwise it is keyed by the metadata's position, which then has to match the
            // text's field order.
            for (var col = 0; col < tableMetadata.Columns.Count; col++)
            {
                var columnData = tableMetadata.Columns[col];
                var columnDataType = DataType.FromImportType(columnData.DataType.RuntimeType);

                if (settings.MapDataOnColumnNames)
                {
                    dataReaderSettings.DataTypesGivenName[columnData.Name] = columnDataType;
                }
                else
                {
                    dataReaderSettings.SetDataType(col, columnDataType);
                }
            }

            dataReaderSettings.MinimumFieldCount = settings.MinimumFieldCount;
            dataReaderSettings.Separator = settings.Separator;
            dataReaderSettings.AddColumnNameRow(settings.ColumnNameRow);
            dataReaderSettings.AllowNewlinesInQuotedFields = settings.AllowNewLinesInQuotedFields;
            dataReaderSettings.CultureName = settings.CultureName;
            dataReaderSettings.CodePage = settings.CodePage;

            var rowCount = 0L;
            using (var seekableStream = SeekableStream.MakeSeekable(textDataStream, "atdr"))
            using (var textDataReader = new Import.TextDataReader(seekableStream, dataReaderSettings, false))
            {
                // A null or empty CultureName parses with the invariant culture. This culture is
                // also used by the conversions below, so decimal separators and date formats
                // follow the configured culture.
                var culture = string.IsNullOrEmpty(settings.CultureName) ? CultureInfo.InvariantCulture : CultureFactory.CreateCulture(settings.CultureName);

                while (textDataReader.Read())
                {
                    for (int col = 0; col < textDataReader.FieldCount; col++)
                    {
                        var columnName = textDataReader.GetName(col);
                        // When mapping by name, a text field with no metadata column of that name
                        // gets null and is skipped, and duplicate names resolve to the first
                        // match; when mapping by position, the metadata column at the same index
                        // is used.
                        var columnData = settings.MapDataOnColumnNames ? tableMetadata.Columns.FirstOrDefault(c => c.Name == columnName) : tableMetadata.Columns[col];

                        if (columnData == null)
                        {
                            continue;
                        }

                        var value = textDataReader.GetValue(col);

                        // Null cells, and empty strings when ImportEmptyStringAsNull is set, are
                        // written as the invalid marker value, so a matched cell still adds
                        // exactly one entry for this row.
                        if (value == null || (settings.ImportEmptyStringAsNull && value is string && string.IsNullOrEmpty((string)value)))
                        {
                            resultWriter.AddValue(StdfValueType.Int.InvalidValue);
                            continue;
                        }
                        
                        // Conversion runs only when the reader returned a different runtime type.
                        // For example, the string "3,5" bound for a double column with a culture
                        // whose decimal separator is a comma becomes 3.5 through
                        // Convert.ChangeType.
                        if (columnData.DataType.RuntimeType != value.GetType())
                        {
                            try
                            {
                                value = Convert.ChangeType(value, columnData.DataType.RuntimeType, culture);
                            }
                            catch (FormatException)
                            {
                                // Add missing values in a correctly typed column in case of parse errors. Not doing this would add a column that only contains the
                                // strings we failed trying to parse, which would be very wrong. Ideally we we should add more diagnostics to the Info, like which cell it failed to parse
                                // and where indicate that it was set to a blank value.
                                resultWriter.AddValue(StdfValueType.Int.InvalidValue);
                                continue;
                            }
                            catch (InvalidCastException)
                            {
                                // A value with no conversion to the target type gets the same
                                // invalid marker as text that fails to parse.
                                resultWriter.AddValue(StdfValueType.Int.InvalidValue);
                                continue;
                            }
                        }

                        resultWriter.AddValue(value);
                    }

                    // Rows count even when every cell was skipped for lacking a metadata column.
                    rowCount++;
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            return new DataReaderResult(rowCount);
        }
    }
}
