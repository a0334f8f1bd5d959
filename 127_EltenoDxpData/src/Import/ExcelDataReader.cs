using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

// ReSharper disable InconsistentNaming

namespace Elteno.Dxp.Data.Import
{
	using DataTable = System.Data.DataTable;
	internal class ExcelDataReader : IDataReader, IErrorProviderDataReader
	{
		private ExcelDataSourceSettings settings;
		private Dictionary<int, string> nameRowColumnNames;
		private Dictionary<int, string> overriddenColumnNames;
		private Dictionary<int, DataType> overriddenColumnTypes;
		private IList<int> ignoredRowsIndexes;
		private IList<int> excludedColumnIndexes;
		private bool ignoreEmptyRows;
		private int rowIndex;
		private object[] currentRow;
		private Exception[] currentRowExceptions;
		private int fieldCount;
		private int emptyRowCount;

		private OleDbDataReader oledbReader;
		private OleDbConnection conn;
	    private Dictionary<int, string> visibleColumnNames;
		private Dictionary<string, int> visibleColumnNameIndexes;
		private List<int> columnIndex;
		private Dictionary<int, int> reverseColumnIndex;
	    private static ILog logger = LogManager.GetLogger(typeof(ExcelDataReader));

		public ExcelDataReader(ExcelDataSourceSettings settings)
		{
			this.settings = settings;
		    overriddenColumnNames = new Dictionary<int, string>(settings.OverriddenColumnNames);
			overriddenColumnTypes = new Dictionary<int, DataType>(settings.OverriddenColumnDataTypes);
			ignoredRowsIndexes = new List<int>(settings.ExcludedRowIndexes);
			excludedColumnIndexes = new List<int>(settings.ExcludedColumnIndices);
			ignoreEmptyRows = settings.IgnoreEmptyRows;

			CreateReader(settings);
			fieldCount = oledbReader.FieldCount;
			SetColumnNames();
			currentRow = new object[fieldCount];
			currentRowExceptions = new Exception[fieldCount];
		}

		private void CreateReader(ExcelDataSourceSettings settings)
		{
			try
			{
				// Reading starts over from the first row after reopening, so the row count must
				// start again as well.
				rowIndex = 0; // Reset start row index since we are recreating the reader
				// The connection is reused when the reader is recreated. Only a closed one is
				// reopened.
				if (conn == null)
				{
					conn = new OleDbConnection(settings.ConnectionString);
				}
				if(conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
			}
			catch(OleDbException ex)
			{
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(Localization.FormatInvariant("Failed to open connection : '{0}'.", settings.ConnectionString));
                }
				ImportException ie = new ImportException(ex.Message, ex);
				ExceptionHelper.SetUserMessage(ie, Localization.Format(Resources.OleDb_UnableToOpen, Environment.NewLine, ex.Message), true);
				throw ie;
			}

			try
			{
				OleDbCommand command = new OleDbCommand(settings.SqlStatement, conn);
				oledbReader = command.ExecuteReader();
			}
			catch (OleDbException ex)
			{
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(Localization.Format("SQL statement: '{0}'.", settings.SqlStatement));
                }
                ImportException ie = new ImportException(ex.Message, ex);
				ExceptionHelper.SetUserMessage(ie, Localization.Format(Resources.OleDb_UnableToRead, Environment.NewLine, ex.Message), true);
				throw ie;
			}
		}

        private void SetColumnNames()
        {
            // Initialize helper structures.
            columnIndex = new List<int>();
            reverseColumnIndex = new Dictionary<int, int>();
            visibleColumnNames = new Dictionary<int, string>();
            visibleColumnNameIndexes = new Dictionary<string, int>();
            nameRowColumnNames = new Dictionary<int, string>();

            // Check if there are any name rows.
            if (settings.NameRows != null && settings.NameRows.Count > 0)
            {
                // It is important to consider rows in order.
                List<int> orderedNameRowIndexes = new List<int>(settings.NameRows);
                orderedNameRowIndexes.Sort();
                int lastNameRowIndex = orderedNameRowIndexes[orderedNameRowIndexes.Count - 1];
                List<StringBuilder> nameConstructionList = new List<StringBuilder>();
                for (int i = 0; i < oledbReader.FieldCount; i++)
                {
                    nameConstructionList.Add(new StringBuilder());
                }
                //Read the excel file.
                bool rowRead = false;
                object[] from = new object[oledbReader.FieldCount];
                while (true)
                {
                    rowRead = oledbReader.Read();
                    bool emptyRow = true;
                    if(rowRead)
                    {
                        oledbReader.GetValues(from);

                        for (int i = 0; i < from.Length; i++)
                        {
                            object value = from[i];
                            if(DBNull.Value.Equals(value))
                            {
                                value = null;
                            }
                            if (value != null && !string.IsNullOrEmpty(value.ToString()))
                            {
                                emptyRow = false;
                                break;
                            }
                        }
                    }
                    // When empty rows are ignored, they are not counted in rowIndex, so name-row
                    // indexes refer to non-empty rows only.
                    if (settings.IgnoreEmptyRows & emptyRow)  
                    {
                        if(!rowRead)   // Reached EOR without hitting a name row or non empty row.
                        {
                            break;
                        }
                    }
                    else
                    {
                        if(rowRead)
                        {
                            if (orderedNameRowIndexes.Contains(rowIndex)) // currentRow is a name row.
                            {
                                for (int i = 0; i < oledbReader.FieldCount; i++)
                                {
                                    StringBuilder currentName = nameConstructionList[i];
                                    if (currentName.Length > 0)
                                    {
                                        currentName.Append(", ");
                                    }
                                    currentName.Append(from[i]);
                                }
                            }
                        }
                        rowIndex++;
                        // The loop stops after the last name row, which leaves the reader
                        // positioned on the first data row.
                        if (!rowRead || rowIndex > lastNameRowIndex) // if we reached EOR or the last name row, exit the loop.
                        {
                            break;   
                        }
                    }
                }

                for (int i = 0; i < oledbReader.FieldCount; i++)
                {
                    // Only create columns not excluded (whose index is not exluded).
                    if (excludedColumnIndexes.Contains(i) == false)
                    {
                        String constructedName = nameConstructionList[i].ToString();
                        nameRowColumnNames.Add(i, constructedName); 
                    }
                }

                bool hasSkipedRows = false;
                for (int i = 0; i < orderedNameRowIndexes.Count; i++)
                {
                    // The indexes are only contiguous from 0 when each sorted index equals its
                    // position. For example, {0,2} counts as skipped rows while {0,1} does not.
                    if (i != orderedNameRowIndexes[i])
                    {
                        hasSkipedRows = true;
                        break;
                    }
                }

                //Closing and re-opening connection since there is a bug in the ODBC driver when skipping rows
                //and accessing the data after.
                if (hasSkipedRows)
                {
                    try
                    {
                        oledbReader.Close();
                    }
                    catch (OleDbException)
                    {
                        //Some driver return an exception on try to close.
                        //Intentinaly left empty!
                    }
                    // The recreated reader starts again at the first row with rowIndex at 0.
                    CreateReader(settings);
                }
            }

            string columnName;
            List<String> preCreatedColumnNames = new List<string>();
            for (int i = 0; i < fieldCount; i++)
            {
                if(excludedColumnIndexes.Contains(i) == false)
                {
                    columnIndex.Add(i);
                    columnName = oledbReader.GetName(i);
                    // Precedence is user override, then name rows, then the provider's column
                    // name. When FirstRowIsHeader is false, a numbered default based on the
                    // ordinal plus 1 is used instead.
                    if (overriddenColumnNames.TryGetValue(i, out string overriddenName))
                    {
                        columnName = overriddenName;
                    }
                    else if (nameRowColumnNames.TryGetValue(i, out string nameRowName))
                    {
                        columnName = nameRowName;
                    }
                    else
                    {
                        if(settings.FirstRowIsHeader == false)
                        {
                            columnName = Localization.Format(Resources.DefaultColumnName, i + 1);
                        }
                    }

                    preCreatedColumnNames.Add(columnName);
                }
            }

            for (int i = 0; i < columnIndex.Count; i++)
            {
                reverseColumnIndex.Add(columnIndex[i], i);
            }

            // Names are made unique because visibleColumnNameIndexes needs distinct keys. Position
            // i here is the compacted visible index, not the ordinal.
            var uniqueVisibleColumnNames = NameString.CreateUniqueNameCollection(Resources.DefaultColumnNameBase, preCreatedColumnNames);

            for (int i = 0; i < uniqueVisibleColumnNames.Count; i++)
            {
                visibleColumnNames.Add(i, uniqueVisibleColumnNames[i]);
                visibleColumnNameIndexes.Add(uniqueVisibleColumnNames[i], i);
            }
        }

		private string GetExternalName(int index)
		{
			return oledbReader.GetName(columnIndex[index]);
		}

		private void CheckRowException(int i)
		{
			if (currentRowExceptions[i] != null)
			{
				throw currentRowExceptions[i];
			}
		}

		/// <summary>
		/// Returns the <see cref="T:System.String"/> value of the specified field of the current record when the field
		/// is of string type and has a value.
		/// </summary>
		/// <param name="columnIndex">The index of the requested column.</param>
		/// <returns>The specified field value, or <c>null</c> if the field is empty or not of string type.</returns>
		public string GetError(int columnIndex)
		{
			// Only string-typed cells are returned. A stored conversion error on such a cell is
			// thrown by GetString instead of being returned.
			if (currentRow[columnIndex] != null && GetFieldType(columnIndex) == typeof (string))
			{
				return GetString(columnIndex);
			}

			return null;
		}

		#region IDataReader Members

		/// <see cref="IDataReader.FieldCount"/>
		public int FieldCount
		{
			get { return columnIndex.Count; }
		}

		/// <see cref="IDataReader.GetBoolean"/>
		public bool GetBoolean(int i)
		{
			return oledbReader.GetBoolean(columnIndex[i]);
		}

		/// <see cref="IDataReader.GetByte"/>
		public byte GetByte(int i)
		{
			return oledbReader.GetByte(columnIndex[i]);
		}

		/// <see cref="IDataReader.GetBytes"/>
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return oledbReader.GetBytes(columnIndex[i], fieldOffset, buffer, bufferoffset, length);
		}

		/// <see cref="IDataReader.GetChar"/>
		public char GetChar(int i)
		{
			return oledbReader.GetChar(columnIndex[i]);
		}

		/// <see cref="IDataReader.GetChars"/>
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return oledbReader.GetChars(columnIndex[i], fieldoffset, buffer, bufferoffset, length);
		}

		/// <see cref="IDataReader.GetData"/>
		public IDataReader GetData(int i)
		{
			return oledbReader.GetData(columnIndex[i]);
		}

		/// <see cref="IDataReader.GetFloat"/>
		public float GetFloat(int i)
		{
			return oledbReader.GetFloat(columnIndex[i]);
		}

		/// <see cref="IDataReader.GetGuid"/>
		public Guid GetGuid(int i)
		{
			return oledbReader.GetGuid(columnIndex[i]);
		}

		/// <see cref="IDataReader.GetInt16"/>
		public Int16 GetInt16(int i)
		{
			return oledbReader.GetInt16(columnIndex[i]);
		}

		/// <see cref="IDataReader.Close"/>
		public void Close()
		{
			oledbReader.Close();
			conn.Close();
		}
			
		/// <see cref="IDataReader.Depth"/>
		public int Depth
		{
			get { return oledbReader.Depth; }
		}

		/// <see cref="IDataReader.GetSchemaTable"/>
		public DataTable GetSchemaTable()
		{
			return oledbReader.GetSchemaTable();
		}

		/// <see cref="IDataReader.IsClosed"/>
		public bool IsClosed
		{
			get { return oledbReader.IsClosed; }
		}

		/// <see cref="IDataReader.NextResult"/>
		public bool NextResult()
		{
			return oledbReader.NextResult();
		}

		/// <see cref="IDataReader.RecordsAffected"/>
		public int RecordsAffected
		{
			get { return oledbReader.RecordsAffected; }
		}

		/// <see cref="IDataReader.IsDBNull"/>
		public bool IsDBNull(int i)
		{
			// A cell whose conversion failed also reports as null here, even though GetValue would
			// throw.
			return (currentRow[i] == null);
		}

		/// <see cref="IDataReader.GetDataTypeName"/>
		public string GetDataTypeName(int i)
		{
			int ordinal = columnIndex[i];
			// Overrides are keyed by provider ordinal, not by visible index.
			if (overriddenColumnTypes.TryGetValue(ordinal, out DataType type) == false)
			{
				return oledbReader.GetDataTypeName(ordinal);
			}

			return type.ToString();
		}

		/// <see cref="IDataReader.GetFieldType"/>
		public Type GetFieldType(int i)
		{
			int ordinal = columnIndex[i];
			if (overriddenColumnTypes.TryGetValue(ordinal, out DataType type) == false)
			{
				return oledbReader.GetFieldType(ordinal);
			}

			return GetExcelReaderDataType(type);
		}

		/// <see cref="IDataReader.GetName"/>
		public string GetName(int i)
		{
			return visibleColumnNames[i];
		}

		/// <see cref="IDataReader.GetOrdinal"/>
		public int GetOrdinal(string name)
		{
			// An unknown name returns -1 instead of throwing.
			if (visibleColumnNameIndexes.TryGetValue(name, out int index) == false)
			{
				return -1;
			}

			return index;
		}

		/// <see cref="IDataReader.Read"/>
		public bool Read()
		{
			// The empty-row counter is reset on each call only when empty rows are skipped.
			if (ignoreEmptyRows)
			{
				emptyRowCount = 0;
			}

			while (true)
			{
				// rowIndex counts every row consumed after the name rows, including excluded ones.
				// ignoredRowsIndexes is matched against that count.
				bool read = oledbReader.Read();
				if (read == false)
				{
					return false;
				}

				bool emptyRow = true;

				//Have to read out the actual values to be able to check them. Since GetValues doesn't include 
				// excluded columns we have to do a temp array first.
				object[] tempCurrentRow = new object[fieldCount];
				int index = 0;
				// The raw provider row is indexed by ordinal and includes excluded columns.
				// currentRow and currentRowExceptions are compacted to visible columns through
				// index, so both numberings must not be mixed.
				GetValues(tempCurrentRow);

				//Clear the current row
				for (int i = 0; i < fieldCount; i++)
				{
					if (excludedColumnIndexes.Contains(i) == false)
					{
						// An error from the previous row must be cleared, or it would be rethrown
						// for a good cell.
						currentRowExceptions[index] = null;
						object value = tempCurrentRow[i];
						if (value.Equals(DBNull.Value))
						{
							value = null;
						}

						if (value != null && !string.IsNullOrEmpty(value.ToString()))
						{
							emptyRow = false;
						}

						DataType overriddenColumnType = DataType.Undefined;
						// Only cells with a value and an overridden type are converted. A
						// conversion failure leaves the cell null and keeps the exception, which
						// GetValue and the typed getters then throw.
						if (value != null && overriddenColumnTypes.TryGetValue(i, out overriddenColumnType))
						{
							try
							{
								value = ConvertToDataType(overriddenColumnType,
																value /*new value*/);
							}
							catch (InvalidCastException iex)
							{
								currentRowExceptions[index] = iex;
								value = null;
							}
							catch (FormatException fex)
							{
								currentRowExceptions[index] = fex;
								value = null;
							}
							catch (OverflowException oex)
							{
								currentRowExceptions[index] = oex;
								value = null;
							}
						}

						currentRow[index] = value;
						index++;
					}
				}

				if (emptyRow)
				{
					emptyRowCount++;

					// More than 1000 empty rows in a row are taken as the end of the data.
					if (emptyRowCount > 1000)
						return false;

					if (ignoreEmptyRows)
					{
						continue;
					}
				}

				// Excluded rows are read and converted first, then dropped here, so their
				// conversion errors never surface.
				if (ignoredRowsIndexes.Contains(this.rowIndex) == false)
				{
					break;
				}

				//Only incremented for skipped rows not used rows.
				rowIndex++;
			}

			rowIndex++;
			return true;
		}

		/// <see cref="IDataReader.GetValue"/>
		public object GetValue(int i)
		{
			CheckRowException(i);
			return currentRow[i];
		}

		/// <see cref="IDataReader.GetValues"/>
		public int GetValues(object[] values)
		{
			// This fills values by provider ordinal, including excluded columns. It is not mapped
			// to visible columns like the other getters.
			return oledbReader.GetValues(values);
		}


		/// <see cref="IDataReader.GetDateTime"/>
		public DateTime GetDateTime(int i)
		{
			CheckRowException(i);
			return (DateTime) currentRow[i];
		}

		/// <see cref="IDataReader.GetDecimal"/>
		public decimal GetDecimal(int i)
		{
			CheckRowException(i);
			return (decimal) currentRow[i];
		}

		/// <see cref="IDataReader.GetDouble"/>
		public double GetDouble(int i)
		{
			CheckRowException(i);
			return (double) currentRow[i];
		}

		/// <see cref="IDataReader.GetInt32"/>
		public int GetInt32(int i)
		{
			CheckRowException(i);
			return (int) currentRow[i];
		}

		/// <see cref="IDataReader.GetInt64"/>
		public long GetInt64(int i)
		{
			CheckRowException(i);
			return (long) currentRow[i];
		}

		/// <see cref="IDataReader.GetString"/>
		public string GetString(int i)
		{
			CheckRowException(i);
			return (string) currentRow[i];
		}

		/// <see cref="IDataReader.this[string]"/>
		public object this[string name]
		{
			// This lookup by name goes straight to the provider, so it uses provider names and raw
			// values, not overridden names or converted values.
			get { return oledbReader[name]; }
		}

		/// <see cref="IDataReader.this[int]"/>
		public object this[int i]
		{
			// This returns the raw provider value, without type conversion or stored errors.
			get { return oledbReader[columnIndex[i]]; }
		}

		#endregion

		#region Static type conversion methods

		// Array of common currency symbols.
		private static string[] CurrencySymbols = { "$", "£", "€", "¥", "kr" };

		#region Static ConvertToDataType Method

		/// <summary>
		/// Converts a cell value to the specified data type.
		/// </summary>
		/// <param name="toDataType">Type to convert to.</param>
		/// <param name="value">Incoming value to convert to type.</param>
		/// <returns>The converted value.</returns>
		public static object ConvertToDataType(DataType toDataType, object value)
		{
			if (value == null)
			{
				return null;
			}

			if (toDataType == DataType.Date || toDataType == DataType.DateTime || toDataType == DataType.Time)
			{
				return ConvertToDateTime(toDataType, value);
			}
			else if (toDataType == DataType.Currency)
			{
				return ConvertToDecimal( value);
			}
			else if (toDataType == DataType.Real)
			{
				return ConvertToDouble( value);
			}
			else if (toDataType == DataType.Integer)
			{
				return ConvertToInteger( value);
			}
			else if (toDataType == DataType.String)
			{
				return value.ToString();
			}

			// Any other target type gives null, so the cell reads as empty.
			return null;
		}

		private static object ConvertToDateTime(DataType toDataType, object value)
		{
			DateTime dateTime;

			if (value.GetType() == typeof(double) || value.GetType() == typeof(decimal) || value.GetType() == typeof(int))
			{
				try
				{
					// Negative serials and results past DateTime.MaxValue throw
					// ArgumentOutOfRangeException. This is turned into OverflowException so that
					// Read records it as a bad cell value instead of letting it escape.
					dateTime = ExcelSerialDateTimeToDateTime(Convert.ToDouble(value, CultureInfo.InvariantCulture));
				}
				catch (ArgumentOutOfRangeException ex)
				{
					throw new OverflowException(ex.Message);
				}
			}
			else if (value.GetType() == typeof(string))
			{
				string text = value as string;
				if (string.IsNullOrEmpty(text))
				{
					return null;
				}
				TimeSpan textTimeSpan;
				// we handle time (aka time span) with the actual data type DateTime
				// (the presence of days will indicate a DateTime rather than just a time span)
				if (TimeSpan.TryParse(text, out textTimeSpan) && textTimeSpan.Days == 0)
				{
					dateTime = new DateTime(1, 1, 1, textTimeSpan.Hours, textTimeSpan.Minutes, textTimeSpan.Seconds, textTimeSpan.Milliseconds);
				}

                else if (!DateTime.TryParse(text, out dateTime))
				{
					// This check is needed since the TryParse doesn't understand the html date that excel can export.
					double seiralDate;
					// Numeric text is taken as an Excel serial date. Text that is neither a date
					// nor a number gives null, not an error.
					if (double.TryParse(text, out seiralDate) == false)
					{
						return null;
					}
					try
					{
						dateTime = ExcelSerialDateTimeToDateTime(seiralDate);
					}
					catch (ArgumentOutOfRangeException ex)
					{
						throw new OverflowException(ex.Message);
					}
				}

			}
			else
			{
				dateTime = Convert.ToDateTime(value, CultureInfo.CurrentCulture);
			}

			// Time keeps only the clock part, so the date from any source is reset to 0001-01-01.
			if (toDataType == DataType.Time)
			{
				dateTime = new DateTime(1, 1, 1, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
			}

			return dateTime;
		}

		private static object ConvertToDecimal(object value)
		{
			decimal decimalNumber;
			if (value.GetType() == typeof (string))
			{
				string text = value as string;
				if (string.IsNullOrEmpty(text))
				{
					return null;
				}

				// The tries run from strictest to loosest. The first is plain current-culture
				// parsing. The second allows the culture's own currency format. The last retries
				// with each symbol in CurrencySymbols, so "€12.50" can still parse under a culture
				// whose symbol is "$". Text that matches none of them gives null.
				if (decimal.TryParse(text, out decimalNumber))
				{
					return decimalNumber;
				}
				if (decimal.TryParse(text, NumberStyles.Currency, CultureInfo.CurrentCulture, out decimalNumber))
				{
					return decimalNumber;
				}

				CultureInfo cloneCultureInfo = (CultureInfo) CultureInfo.CurrentCulture.Clone();
				for (int i = 0; i < CurrencySymbols.Length; i++)
				{
					cloneCultureInfo.NumberFormat.CurrencySymbol = CurrencySymbols[i];
					if (decimal.TryParse(text, NumberStyles.Currency, cloneCultureInfo, out decimalNumber))
					{
						return decimalNumber;
					}
				}
				return null;
			}

			decimalNumber = Convert.ToDecimal(value, CultureInfo.CurrentCulture);
			return decimalNumber;			
		}

		private static object ConvertToDouble(object value)
		{
			double doubleNumber;
			if (value.GetType() == typeof (string))
			{
				string text = value as string;
				if (string.IsNullOrEmpty(text))
				{
					return null;
				}
				if (double.TryParse(text, out doubleNumber) == false)
				{
					return null;
				}
			}
			else
			{
				doubleNumber = Convert.ToDouble(value, CultureInfo.CurrentCulture);
			}

			return doubleNumber;			
		}

		private static object ConvertToInteger(object value)
		{
			int intergerNumber;
			if (value.GetType() == typeof(string))
			{
				string text = value as string;
				if (string.IsNullOrEmpty(text))
				{
					return null;
				}
				double dec;

				// double must be used since "System.Int32.Parse(string)" only allows integers
				if (double.TryParse(text, out dec) == false)
				{
					return null;
				}

				// The cast truncates toward zero, so "3.9" becomes 3 and "-3.9" becomes -3.
				intergerNumber = (int)dec;
			}
			else
			{
				// Non-text values go through Convert, which rounds instead of truncating and
				// throws OverflowException when the value is out of range.
				intergerNumber = Convert.ToInt32(value, CultureInfo.CurrentCulture);
			}

			return intergerNumber;
		}

		/// <summary>
		/// This must stay in step with ConvertToDataType, because GetFieldType reports this type
		/// while the typed getters cast the converted value to it.
		/// </summary>
		private static Type GetExcelReaderDataType(DataType toDataType)
		{
			if (toDataType == DataType.Date || toDataType == DataType.DateTime || toDataType == DataType.Time)
			{
				return typeof (DateTime);
			}
			else if (toDataType == DataType.Currency)
			{
				return typeof (decimal);
			}
			else if (toDataType == DataType.Real)
			{
				return typeof (double);
			}
			else if (toDataType == DataType.Integer)
			{
				return typeof (int);
			}
			else
			{
				return typeof (string);
			}
		}

		#endregion Static ConvertToDataType Method

		/// <summary>
		/// Convert an Excel serial DateTime to a .NET DateTime
		/// </summary>
		/// <param name="serialDateTime">An Excel serial DateTime</param>
		/// <returns>A .NET DateTime</returns>
		[DoNotUseOutsideAssembly]
		internal static DateTime ExcelSerialDateTimeToDateTime(double serialDateTime)
		{
			double days = Math.Floor(serialDateTime);
			// Excel serial dates count days from 1900-01-01 as day 1 and include a 29 February
			// 1900 that never existed. For example, 61.5 gives days = 61 and temp = 43200 seconds;
			// one is taken off for the day-1 base and one for the missing leap day, leaving 59
			// days, so the result is 1900-03-01 12:00. Serial 59 becomes 1900-02-28.
			double temp = (serialDateTime - days) * 24 * 60 * 60;
			DateTime dateTime = new DateTime(1900, 1, 1);
			if (days < 0)
			{
				throw new ArgumentOutOfRangeException("serialDateTime", "Cannot convert negative days to DateTime");
			}

			// A serial below 1 is a time on its own, so it is placed on DateTime.MinValue. For
			// example, 0.25 gives 0001-01-01 06:00.
			if (days == 0)  // Indicates that only time was entered.
			{
				dateTime = DateTime.MinValue;
			}
			else
			{
				days--;   //Adding one to much
			}
			// Serial 60 also loses the leap-day step and lands on the same date as 59.
			if (days > 59)  //No 29 feb in 1900
			{
				days--;
			}
			dateTime = dateTime.AddDays(days);
			// The fraction of a day is rounded to whole seconds, so milliseconds are lost.
			return dateTime.AddSeconds(Math.Round(temp));
		}

		#endregion Static type conversion methods

		/// <summary>
		/// ExcelDataSource.ColumnIndex holds the visible index. The external name is the provider's
		/// name for the mapped ordinal.
		/// </summary>
		internal IList<DataColumnProperties> GetDataColumnProperties()
		{
			List<DataColumnProperties> columnProperties = new List<DataColumnProperties>();
			for (int i = 0; i < FieldCount; i++)
			{
				DataColumnProperties prop = new DataColumnProperties();
				prop.SetProperty("ExcelDataSource.ColumnIndex", i);
				string externalColumnName = GetExternalName(i);
				if (string.IsNullOrEmpty(externalColumnName) == false)
				{
					prop.ExternalName = externalColumnName;
				}

				columnProperties.Add(prop);
			}

			return columnProperties;
		}

		#region Implementation of IDisposable

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases the unmanaged resources allocated by this object and, optionally, releases the managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
                DateTime start = DateTime.UtcNow;
                // The reader is disposed before the connection it reads from.
                oledbReader.Dispose();
                if (logger.IsDebugEnabled)
                {
                    logger.Debug(Localization.Format("Disposing OleDbDataReader took: {0} seconds", DateTime.UtcNow.Subtract(start).TotalSeconds));
                }
				conn.Dispose();
			}
		}

		#endregion
	}
}
