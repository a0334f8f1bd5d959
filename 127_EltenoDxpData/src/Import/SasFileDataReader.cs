/*
 * Streams the rows of one SAS data set through ADO as an IDataReader, and exposes only the columns
 * that the settings select. The constructor opens the connection. Initialize then reads per-column
 * metadata from the schema, can build a "SAS Formats" string, opens a static read-only recordset
 * on the table and asks the settings which columns to include. Callers address columns by an
 * external index, which counts included columns only. BuildMappings translates between that index
 * and the real position among all schema columns. Each Read fetches one row of just the included
 * fields into currentAdoRow, which the typed getters then index, and Dispose releases the
 * recordset and the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using log4net;
using Microsoft.Interop.ADO;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	using DataTable = System.Data.DataTable;
    /// <summary>
    /// Reader for SAS datasets.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SasFileDataReader : IDataReader, IDataRecord
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SasFileDataReader));

        /// <summary>
        /// Holds the real column ordinals, one per included column in external order, and is passed
        /// to GetRows as its field list. It stays empty until the first NextResult fills it.
        /// </summary>
        private object[] adoColumns = new object[0];
        private Recordset sasRecordSet;
        private Connection connection;
        /// <summary>
        /// Holds the column selection from settings.Match. Its Capacity is treated as the count of
        /// all real columns and its Count as the number included, which is also FieldCount.
        /// </summary>
        private IndexSet includedColumns;
        /// <summary>
        /// Maps an external index to a real ordinal. BuildMappings builds it lazily, together with
        /// realToExternal.
        /// </summary>
        private ChunkedList<int> externalToReal;
        /// <summary>
        /// Maps a real ordinal to an external index, and holds -1 for columns the settings exclude.
        /// </summary>
        private ChunkedList<int> realToExternal;

        /// <summary>
        /// Holds every named schema column in real order, with unique descriptions, and is indexed
        /// by real ordinal.
        /// </summary>
        private IList<SasFileDataColumn> actualColumns;

        private SasFileDataSourceSettings settings;
        /// <summary>
        /// Holds the result of the last GetRows call: a two-dimensional array indexed [external
        /// field, 0], because only one row is fetched at a time.
        /// </summary>
        private object currentAdoRow;

        /// <summary>
        /// Opens the ADO connection with the settings' credentials and hands it to Initialize. Any
        /// failure in either step is rethrown as an ImportException that quotes the connection
        /// string, and this includes import errors raised by Initialize.
        /// </summary>
        public SasFileDataReader(SasFileDataSourceSettings settings)
        {
            Robustness.ValidateArgumentNotNull("settings", settings);

            using (Timing.BeginBlock("SasFileDataReader.ctor"))
            {
                // Create and open SAS Connection
                Connection localConnection = new ConnectionClass();
                localConnection.ConnectionString = settings.ConnectionString;
                this.settings = settings;

                try
                {
                    localConnection.Open(settings.ConnectionString, settings.UserId, settings.Password, 0);
                    Initialize(localConnection, settings.TableName, settings.SasFormat);
                }
                catch (Exception ex)
                {
                    throw new Exceptions.ImportException(Localization.Format("Unable to open OLE DB connection.\r\nConnectionString = '{0}'.", settings.ConnectionString), ex);
                }
            }
        }

        /// <summary>
        /// Used to access DataType information that is missing in the DataColumnSchema 
        /// but still used by the SasFileLdr
        /// </summary>
        public IList<SasFileDataColumn> ActualColumns
        {
            // This list is indexed by real ordinal, not by the external index that the IDataRecord
            // methods take.
            get { return actualColumns;}
        }

        #region IDataReader Members

        /// <summary>
        /// Closes only the recordset; the connection stays open until Dispose.
        /// </summary>
        public void Close()
        {
            sasRecordSet.Close();
        }

        public int Depth
        {
            get { throw new NotImplementedException(); }
        }

        public DataTable GetSchemaTable()
        {
            throw new NotImplementedException();
        }

        public bool IsClosed
        {
            get
            {
                return sasRecordSet.State == ((int)ObjectStateEnum.adStateClosed);
            }
        }

        /// <summary>
        /// Fetches the next row. Returns false at EOF or when GetRows yields null; otherwise
        /// currentAdoRow holds the new row and the cursor has moved past it.
        /// </summary>
        public bool NextResult()
        {

            if (sasRecordSet.EOF)
            {
                return false;
            }

            // Built once: with included real columns 0, 2 and 3, adoColumns becomes {0, 2, 3}, so
            // the fetched array lists those fields in external order.
            if (adoColumns.Length == 0)
            {
                adoColumns = new object[FieldCount];
                for (int i = 0; i < adoColumns.Length; i++)
                {
                    adoColumns[i] = ConvertExternalIndexToReal(i);
                }
            }

            // GetRows with one row and start 0 (the current record) returns a fields-by-rows
            // Variant array that holds only the requested field ordinals.
            currentAdoRow = sasRecordSet.GetRows(1, 0, adoColumns);
            if (currentAdoRow == null)
            {
                return false;
            }

            return true;
        }

        public bool Read()
        {
            return NextResult();
        }

        public int RecordsAffected
        {
            get { return -1; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only the disposing path releases anything. The recordset is closed only if it is still
        /// open, and both references are set to null, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (sasRecordSet != null)
            {
                if (sasRecordSet.State != ((int)ObjectStateEnum.adStateClosed))
                    sasRecordSet.Close();
                sasRecordSet = null;
            }

            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }

        #endregion

        #region IDataRecord Members

        public int FieldCount
        {
            get { return this.includedColumns.Count;}
        }

        /// <summary>
        /// Returns -1 for an index outside 0..Count-1 instead of throwing, and builds the mappings
        /// on first use.
        /// </summary>
        private int ConvertExternalIndexToReal(int i)
        {
            if (i < 0 || i >= this.includedColumns.Count)
                return -1;

            if (this.externalToReal == null)
                this.BuildMappings();

            return this.externalToReal[i];
        }

        /// <summary>
        /// Accepts any real ordinal below Capacity. The result is -1 when that column is excluded.
        /// </summary>
        private int ConvertRealIndexToExternal(int i)
        {
            if (i < 0 || i >= this.includedColumns.Capacity)
                return -1;

            if (this.realToExternal == null)
                this.BuildMappings();

            return this.realToExternal[i];
        }

        /// <summary>
        /// Walks one flag per real column. An included column gets the next external number and
        /// records its real ordinal; an excluded one gets -1, and only in realToExternal. Flags
        /// {true, false, true, true} give realToExternal {0, -1, 1, 2} and externalToReal {0, 2,
        /// 3}.
        /// </summary>
        private void BuildMappings()
        {
            this.realToExternal = new ChunkedList<int>(this.includedColumns.Capacity);
            this.externalToReal = new ChunkedList<int>(this.includedColumns.Count);

            using (IEnumerator<bool> enumerator = this.includedColumns.GetBooleanEnumerator())
            {
                int toExternal = 0;
                int toReal = 0;
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current)
                    {
                        this.realToExternal.Add(toExternal);
                        this.externalToReal.Add(toReal);
                        ++toExternal;
                    }
                    else
                    {
                        this.realToExternal.Add(-1);
                    }
                    ++toReal;
                }
            }
        }

        /// <summary>
        /// Gets boolean value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public bool GetBoolean(int i)
        {
            // Like the other direct reads of currentAdoRow, this getter uses the external index
            // unchanged and needs a prior Read that returned true.
            ValidateIndexRange(i);
            return (bool)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets byte value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public byte GetByte(int i)
        {
            ValidateIndexRange(i);
            // The value is read from currentAdoRow, which holds only included fields in external
            // order, so no index conversion is needed.
            log.Debug("Reading unsupported data type 'byte' from SAS file using GetByte.");
            return (byte)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets bytes for byte columns.
        /// </summary>
        /// <param name="i">Column index</param>
        /// <param name="fieldOffset">Offset to get from</param>
        /// <param name="buffer">Buffer to store bytes in</param>
        /// <param name="bufferoffset">Offset for buffer</param>
        /// <param name="length">Length</param>
        /// <returns>Length of array.</returns>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            ValidateIndexRange(i);
            i = ConvertExternalIndexToReal(i);
            log.Debug("Reading unsupported data type 'byte[]' from SAS file using GetBytes.");
            return 0;
        }

        /// <summary>
        /// Gets char value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public char GetChar(int i)
        {
            ValidateIndexRange(i);
            log.Debug("Reading unsupported data type 'char' from SAS file using GetChar.");
            return (char)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets char array value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            ValidateIndexRange(i);
            i = ConvertExternalIndexToReal(i);
            log.Debug("Reading unsupported data type 'char[]' from SAS file using GetChars.");
            return 0;
        }

        /// <summary>
        /// Gets IDataReader value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public IDataReader GetData(int i)
        {
            ValidateIndexRange(i);
            i = ConvertExternalIndexToReal(i);
            log.Debug("Reading unsupported data type 'IDataReader' from SAS file using GetData.");
            return null;
        }

        /// <summary>
        /// Gets string represenation datatype for given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public string GetDataTypeName(int i)
        {
            ValidateIndexRange(i);

            i = ConvertExternalIndexToReal(i);
            // actualColumns is indexed by real ordinal, so the conversion above must come first.
            // An empty Elteno type name falls back to the name of the .NET type mapped from the
            // ADO field type.
            if (!String.IsNullOrEmpty(actualColumns[i].DataType.Name))
            {
                return actualColumns[i].DataType.Name;
            }
            return SasFileUtilities.AdoTypeToNetType(this.sasRecordSet.Fields[i].Type).Name;
        }

        /// <summary>
        /// Gets DateTime value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public DateTime GetDateTime(int i)
        {
            ValidateIndexRange(i);

            // The raw value is read with the external index before i is converted, because the row
            // array holds only the included fields while actualColumns holds all columns.
            object value = (((object[,]) currentAdoRow)[i, 0]);
            i = ConvertExternalIndexToReal(i);
            // Only columns whose mapped type is DateTime are converted, and their SAS format
            // decides between days, seconds or time of day. Any other column gives
            // DateTime.MinValue.
            if (actualColumns[i].Type == typeof(DateTime))
            {
                return (SasFileUtilities.ConvertToDateTime(value, actualColumns[i].SasFormatString));
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Gets decimal value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public decimal GetDecimal(int i)
        {
            ValidateIndexRange(i);
            log.Debug("Reading unsupported data type 'decimal' from SAS file using GetDecimal.");
            return (decimal)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets double value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public double GetDouble(int i)
        {
            ValidateIndexRange(i);
            return (double)(((object[,]) currentAdoRow)[i, 0]);

        }

        /// <summary>
        /// Gets column type for given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public Type GetFieldType(int i)
        {
            ValidateIndexRange(i);
            i = ConvertExternalIndexToReal(i);
            // The mapped type is used only when MapToEltenoTypes is set. Otherwise the provider's
            // ADO type decides; for example, a field reported as adDouble gives double.
            if (settings.MapToEltenoTypes && (actualColumns[i].Type != null))
            {
                return actualColumns[i].Type;
            }
            return SasFileUtilities.AdoTypeToNetType(sasRecordSet.Fields[i].Type);
        }

        /// <summary>
        /// Gets float value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public float GetFloat(int i)
        {
            ValidateIndexRange(i);
            log.Debug("Reading unsupported data type 'float' from SAS file using GetFloat.");
            return (float)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets Guid value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public Guid GetGuid(int i)
        {
            ValidateIndexRange(i);
            log.Debug("Reading unsupported data type 'Guid' from SAS file using GetGuid.");
            return (Guid)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets Int16 value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public Int16 GetInt16(int i)
        {
            ValidateIndexRange(i);
            log.Debug("Reading unsupported data type 'short' from SAS file using GetInt16.");
            return (Int16)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets Int32 value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public int GetInt32(int i)
        {
            ValidateIndexRange(i);
            // Convert.ToInt32 accepts any convertible value. A stored double is rounded to the
            // nearest integer with ties to even, so 2.5 gives 2 and 3.5 gives 4.
            return Convert.ToInt32(((object[,]) currentAdoRow)[i, 0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets Int64 value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public Int64 GetInt64(int i)
        {
            ValidateIndexRange(i);
            log.Debug("Reading unsupported data type 'long' from SAS file using GetInt64.");
            return (Int64)(((object[,]) currentAdoRow)[i, 0]);
        }

        /// <summary>
        /// Gets name of column with given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public string GetName(int i)
        {
            ValidateIndexRange(i);

            i = ConvertExternalIndexToReal(i);

            // With UseDescriptionAsColumnName the result is the description made unique by
            // GenerateUniqueNames; otherwise it is the raw field name from the recordset.
            if (settings.UseDescriptionAsColumnName)
            {
                return actualColumns[i].Description;
            }
            return this.sasRecordSet.Fields[i].Name;
        }

        /// <summary>
        /// Gets index of column with given name.
        /// </summary>
        /// <param name="name">Column name</param>
        public int GetOrdinal(string name)
        {
            // A linear search with ordinal string equality, where the first match wins. A match on
            // an excluded column, or no match at all, returns -1.
            foreach (SasFileDataColumn column in actualColumns)
            {
                if (settings.UseDescriptionAsColumnName)
                {
                    if (column.Description == name)
                        return this.ConvertRealIndexToExternal(column.ColumnIndex);
                }
                else
                {
                    if (column.Name == name)
                        return this.ConvertRealIndexToExternal(column.ColumnIndex);
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets string value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public string GetString(int i)
        {
            ValidateIndexRange(i);

            // A DBNull value becomes an empty string through DBNull.ToString.
            return (((object[,]) currentAdoRow)[i, 0].ToString());
        }

        /// <summary>
        /// Gets value at given index.
        /// </summary>
        /// <param name="i">Column index</param>
        public object GetValue(int i)
        {
            ValidateIndexRange(i);
            i = ConvertExternalIndexToReal(i);
            log.Debug("Reading unsupported data type 'object' from SAS file using GetValue.");
            return null;
        }

        /// <summary>
        /// Gets array of values.
        /// </summary>
        /// <param name="values">The array to store the values in.</param>
        public int GetValues(object[] values)
        {
            log.Debug("Reading unsupported data type 'object[]' from SAS file using GetValues.");
            return 0;
        }

        /// <summary>
        /// Checks if value at given index is considered DBNull
        /// </summary>
        /// <param name="i">Column index</param>
        public bool IsDBNull(int i)
        {
            ValidateIndexRange(i);

            object value = (((object[,]) currentAdoRow)[i, 0]);

            // A null reference and DBNull both count as missing.
            return value == null || value.GetType() == typeof (DBNull);

        }

        /// <summary>
        /// Gets value with given column name.
        /// </summary>
        /// <param name="name">Column name</param>
        public object this[string name]
        {
            get
            {
                // An unknown or excluded name gives -1, which ValidateIndexRange rejects with
                // IndexOutOfRangeException.
                int i = GetOrdinal(name);
                ValidateIndexRange(i);
                
                return (((object[,]) currentAdoRow)[i, 0]);
            }
        }

        /// <summary>
        /// Gets value with given column index.
        /// </summary>
        /// <param name="i">Column index</param>
        public object this[int i]
        {
            get
            {
                ValidateIndexRange(i);
                return (((object[,]) currentAdoRow)[i, 0]);
            }
        }

        /// <summary>
        /// The connection must already be open. The order of steps matters: metadata is read before
        /// the recordset exists, the format property is set before Open, and the column selection
        /// is computed last from the finished actualColumns.
        /// </summary>
        private void Initialize(Connection connection, string tableName, string sasFormat)
        {
            if (connection.State != ((int)ObjectStateEnum.adStateOpen))
            {
                throw new ArgumentException("Connection not open.", "connection");
            }

            // GetFormatString modifies the sasFormat string, so it should be 
            // done before the connection object is set and the format string is 
            // applied to the recordset object.
            if (settings.MapToEltenoTypes)
            {
                string autoFormat = "";

                // A format given in the settings wins, and the automatic one is built only when
                // none is given. An empty automatic result leaves sasFormat as it was.
                if (String.IsNullOrEmpty(sasFormat))
                {
                    autoFormat = GetFormatString(connection, tableName);
                }

                if (!String.IsNullOrEmpty(autoFormat))
                {
                    sasFormat = autoFormat;
                }
            }

            this.connection = connection;

            // Each column's ColumnIndex is its position among the named schema columns, and that
            // position serves as the real ordinal for the mappings.
            actualColumns = GenerateUniqueNames(GetColumnMetaData(tableName, connection, settings.MapToEltenoTypes));

            // The recordset is bound to the same connection that supplied the metadata.
            this.sasRecordSet = new RecordsetClass();
            this.sasRecordSet.ActiveConnection = connection;

            // The provider property is set only for a non-empty string, so null and "" leave the
            // recordset with its default formatting.
            if (sasFormat != null && sasFormat.Length > 0)
            {
                this.sasRecordSet.Properties["SAS Formats"].Value = sasFormat;
                if (log.IsDebugEnabled)
                {
                    log.Debug(Localization.Format("Using SAS format string: '{0}'.", sasFormat));
                }
            }

            try
            {
                this.sasRecordSet.Open(tableName, Missing.Value,
                    CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly,
                    (int)CommandTypeEnum.adCmdTableDirect);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // This provider message is recognised by its text and becomes an ImportException
                // that carries a localized user message. Other COM and non-COM failures share the
                // generic message.
                if(ex.Message.IndexOf(@"Data Set Name (cTableByteLen) too long.") >= 0) 
                {
                    Exceptions.ImportException e = new Exceptions.ImportException("SAS filename too long", ex);
                    e.SetUserMessage(Localization.Format(Properties.Resources.Import_SAS_FileNameTooLong), true);
                    throw e;
                }
                throw new Exceptions.ImportException("Unable to open SAS Record Set", ex); 
            }
            catch (Exception ex)
            {
                throw new Exceptions.ImportException("Unable to open SAS Record Set", ex);
            }

            // FieldCount and every index conversion depend on this selection, so nothing may read
            // rows before it is set.
            includedColumns = settings.Match(actualColumns);
        }

        // Makes sure that all columns get a unique name.
        private static IList<SasFileDataColumn> GenerateUniqueNames(IList<SasFileDataColumn> columns)
        {
            List<string> names = new List<string>();
            foreach (SasFileDataColumn column in columns) names.Add(column.Description);

            // The descriptions are the names made unique, and the result is read by position, so
            // the name at i belongs to column i. New column objects are needed because every field
            // is read-only; name, types, format and index are copied unchanged.
            IList<string> uniqueNames = NameString.CreateUniqueNameCollection("Column", names);
            List<SasFileDataColumn> newColumns = new List<SasFileDataColumn>();

            for (int i = 0; i < columns.Count; i++)
            {
                SasFileDataColumn oldColumn = columns[i];
                newColumns.Add(new SasFileDataColumn(oldColumn.Name, uniqueNames[i], oldColumn.DataType, oldColumn.SasDataType, oldColumn.SasFormatString, oldColumn.ColumnIndex));
            }
            return newColumns;
        }

        /// <summary>
        /// Build custom format string based on column metadata for proper type conversion.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static string GetFormatString(Connection connection, string tableName)
        {
            if (connection.State != ((int)ObjectStateEnum.adStateOpen))
            {
                throw new ArgumentException("Connection not open.");
            }

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            try
            {
                // The schema restrictions are catalog, schema, table and column. The table name is
                // lowercased here, while the loop below compares names ignoring case.
                string[] restrictions = new string[] { null, null, tableName.ToLowerInvariant(), null };
                Recordset21 schemaRecordSet = connection.OpenSchema(SchemaEnum.adSchemaColumns, restrictions,
                                                                    Missing.Value);

                // When BOF and EOF are both true there are no schema rows. That is reported as an
                // ImportException, which the catch below logs and rethrows.
                if (schemaRecordSet.BOF && schemaRecordSet.EOF)
                {
                    throw new Exceptions.ImportException("Empty data set");
                }

                schemaRecordSet.MoveFirst();

                bool first = true;

                while (!schemaRecordSet.EOF)
                {
                    object schemaTableName = schemaRecordSet.Fields["TABLE_NAME"].Value;
                    // Rows for other tables are skipped.
                    if ((!SasFileUtilities.IsNull(schemaTableName))
                        && tableName.Equals(schemaTableName.ToString(),
                                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        object formatName = schemaRecordSet.Fields["FORMAT_NAME"].Value;
                        object formatLength = schemaRecordSet.Fields["FORMAT_LENGTH"].Value;
                        object formatDecimal = schemaRecordSet.Fields["FORMAT_DECIMAL"].Value;
                        string sasDataTypeString = "";

                        object columnName = schemaRecordSet.Fields["COLUMN_NAME"].Value;
                        if (!SasFileUtilities.IsNull(columnName) && !SasFileUtilities.IsNull(formatName))
                        {
                            // don't need to check FORMAT_TYPE but NULL checking
                            // doesn't currently work with VARIANT types
                            sasDataTypeString = ((string)formatName);
                            SasDataType dataType = SasFileUtilities.GetSasDataType(sasDataTypeString);

                            // Only string and integer formats go into the string. Date, datetime
                            // and time formats are left out, and GetDateTime converts their raw
                            // values with ConvertToDateTime instead.
                            if ((dataType == SasDataType.SasFormatString) ||
                                (dataType == SasDataType.SasFormatInteger))
                            {
                                if (!first)
                                {
                                    stringBuilder.Append(",");
                                }

                                first = false;

                                // Entries take the form NAME=FORMATwidth.decimals and are joined
                                // by commas, e.g. Q=QTR1,D=YYQ8.2. The width is added only when
                                // positive, and decimals only after a positive width.
                                stringBuilder.AppendFormat("{0}={1}", (string)columnName, sasDataTypeString);

                                if ((!SasFileUtilities.IsNull(formatLength)) && ((short)formatLength > 0))
                                {
                                    stringBuilder.Append(((short)formatLength).ToString(CultureInfo.InvariantCulture));

                                    if (!SasFileUtilities.IsNull(formatDecimal) && (short)formatDecimal > 0)
                                    {
                                        stringBuilder.AppendFormat(".{0}", formatDecimal);
                                    }
                                }
                            }
                        }
                    }

                    schemaRecordSet.MoveNext();
                }

                schemaRecordSet.Close();
                schemaRecordSet = null;
            }
            catch (Exception ex)
            {
                // Any failure is logged at debug level and rethrown with its stack intact.
                log.Debug("Failed reading SAS metadata.", ex);
                throw;
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Get metadata for SAS file.
        /// </summary>
        /// <param name="tableName">Path to file</param>
        /// <param name="connection">Connection to file</param>
        /// <param name="mapToEltenoTypes">Should SAS format be taken into account</param>
        /// <returns>List of columns</returns>
        private static IList<SasFileDataColumn> GetColumnMetaData(string tableName, Connection connection, bool mapToEltenoTypes)
        {
            List<SasFileDataColumn> columns = new List<SasFileDataColumn>();

            if (connection.State != ((int)ObjectStateEnum.adStateOpen))
            {
                throw new ArgumentException("Connection not open.");
            }

            // Get column meta data
            try
            {
                // The comparison below uses lowercased names on both sides, so matching ignores
                // case.
                tableName = tableName.ToLowerInvariant();

                string[] restrictions = new string[] { null, null, tableName, null };
                Recordset21 schemaRecordSet = connection.OpenSchema(SchemaEnum.adSchemaColumns, restrictions,
                                                                Missing.Value);

                int currentColumnIndex = 0;
                schemaRecordSet.MoveFirst();

                while (!schemaRecordSet.EOF)
                {
                    Fields fields = schemaRecordSet.Fields;

                    object schemaTableName = fields["TABLE_NAME"].Value;
                    if (!SasFileUtilities.IsNull(schemaTableName) &&
                        (tableName.Equals(schemaTableName.ToString().ToLowerInvariant())))
                    {

                        // DATA_TYPE arrives as a boxed integer and is cast to the ADO type enum
                        // that SasFileDataColumn.Create takes.
                        DataTypeEnum adoFieldDataType =
                            (DataTypeEnum)((int)(fields["DATA_TYPE"].Value));

                        object adoFieldFormatString = fields["FORMAT_NAME"].Value;
                        object adoFieldName = fields["COLUMN_NAME"].Value;
                        object adoFieldDescription = fields["DESCRIPTION"].Value;

                        // Rows without a column name are dropped without using up an index, so
                        // ColumnIndex stays dense: 0, 1, 2, and so on.
                        if (!SasFileUtilities.IsNull(adoFieldName))
                        {
                            SasFileDataColumn sasColumn =
                                SasFileDataColumn.Create(mapToEltenoTypes, adoFieldDataType,
                                                         adoFieldFormatString, adoFieldName, adoFieldDescription, currentColumnIndex);

                            ++currentColumnIndex;
                            columns.Add(sasColumn);
                        }
                    }
                    schemaRecordSet.MoveNext();
                }//while

                schemaRecordSet.Close();
                schemaRecordSet = null;
            }
            catch
            {
                throw;
            }

            return columns;
        }

        private void ValidateIndexRange(int index)
        {
            // The valid range is 0..FieldCount-1, so with three included columns an index of 3
            // throws.
            if (index < 0 || index > (this.FieldCount - 1))
                throw new IndexOutOfRangeException();
        }
        #endregion IDataRecord Members

    }
}
