/*
 * Reads Excel workbooks through the OLE DB Jet or ACE provider and describes how to import them.
 * ExcelDataSourceSettings holds the import choices and builds the connection string and worksheet
 * query from them. It can also guess header, column names and column types by sampling the sheet.
 * ExcelFileDataSource keeps one settings object: it builds the object with ApplyHeuristics when
 * missing, hands it to a prompt model, applies the user's answers and then creates readers from
 * it, either in process or in a subprocess. ExcelFileDataSourceFactory decides which extensions
 * are offered, based on which provider is registered.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Import choices for one workbook and sheet; the collections are keyed or filled with
	/// zero-based column or row indices as used by the reader built from these settings.
	/// </summary>
	[Serializable]
	[PersistenceVersion(18, 0)]
	class ExcelDataSourceSettings : ISerializable
	{
		/// <summary>
		/// Defaults to true and is only changed by ApplyPromptModel or deserialization.
		/// </summary>
		bool _ignoreEmptyRows = true;
		List<int> _excludedColumnIndices = new List<int>();
		List<int> _excludedRowIndexes = new List<int>();
		/// <summary>
		/// Filled by ApplyHeuristics with one entry per field, index 0 to FieldCount-1; the prompt
		/// model may replace it.
		/// </summary>
		Dictionary<int, string> _overriddenColumnNames = new Dictionary<int, string>();
		Dictionary<int, DataType> _overriddenColumnDataTypes = new Dictionary<int, DataType>();
		/// <summary>
		/// -1 means no row holds type names.
		/// </summary>
		int _typeRowIndex = -1;

		public ExcelDataSourceSettings(string filePath, string sqlStatement)
		{
			_filePath = filePath;
			_sqlStatement = sqlStatement;
		}

		public string FilePath
		{
			get { return _filePath; }
			set { _filePath = value; }
		}

		public bool FirstRowIsHeader
		{
			get { return _firstRowIsHeader; }
			set { _firstRowIsHeader = value; }
		}

		public int TypeRowIndex
		{
			get { return _typeRowIndex; }
			set { _typeRowIndex = value; }
		}

		public bool IntermixedColumnsAsString
		{
			get { return _intermixedColumnsAsString; }
			set { _intermixedColumnsAsString = value; }
		}

		public bool IgnoreEmptyRows
		{
			get { return _ignoreEmptyRows; }
			set { _ignoreEmptyRows = value; }
		}

		public List<int> ExcludedRowIndexes
		{
			get { return _excludedRowIndexes; }
			set { _excludedRowIndexes = value; }
		}

		public List<int> ExcludedColumnIndices
		{
			get { return _excludedColumnIndices; }
			set { _excludedColumnIndices = value; }
		}

		public List<int> NameRows
		{
			get { return _nameRows; }
			set { _nameRows = value; }
		}

		public Dictionary<int, string> OverriddenColumnNames
		{
			get { return _overriddenColumnNames; }
			internal set { _overriddenColumnNames = value; }
		}

		public Dictionary<int, DataType> OverriddenColumnDataTypes
		{
			get { return _overriddenColumnDataTypes; }
			set { _overriddenColumnDataTypes = value; }
		}

		public string WorksheetName
		{
			get { return _workSheetName; }
			set
			{
				_workSheetName = value;
				// Setting the worksheet always rewrites SqlStatement, so a custom query is
				// discarded.
				SqlStatement = GetSqlStatementForWorksheet(value);
			}
		}

		/// <summary>
		/// Rebuilt on every read and queries the registry each time; with ACE, a header row and
		/// IMEX set, Extended Properties becomes "Excel 12.0;HDR=Yes;IMEX=1", otherwise Jet with
		/// "Excel 8.0".
		/// </summary>
		public string ConnectionString
		{
			get
			{
				OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
				// Checks the default and 32-bit registry views, so a 32-bit-only ACE still selects
				// the ACE provider.
				bool aceInstalled = ExcelFileDataSourceFactory.IsAceDriverInstalled();
				if (aceInstalled)
				{
					builder.Provider = providerNameAce;
				}
				else
				{
					builder.Provider = providerNameJet;
				}
				builder.DataSource = FilePath;
				var sb = new StringBuilder();
				if (aceInstalled)
				{
					sb.Append("Excel 12.0");
				}
				else
				{
					sb.Append("Excel 8.0");
				}

				sb.Append(";HDR=");
				if (FirstRowIsHeader)
				{
					sb.Append("Yes");
				}
				else
				{
					sb.Append("No");
				}

				// IMEX=1 makes the provider return columns of mixed content as text instead of
				// dropping the values that do not match.
				if (IntermixedColumnsAsString == true)
				{
					sb.Append(";IMEX=1");
				}

				builder["Extended Properties"] = sb.ToString();
				// Only null skips the password; an empty string is still added to the connection
				// string.
				if (Password != null)
				{
					builder.Add("Jet OLEDB:Database Password", Password);
				}
				return builder.ConnectionString;
			}
		}

		public string SqlStatement
		{
			get { return _sqlStatement; }
			set { _sqlStatement = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		/// <summary>
		/// Copies the user's choices from the prompt model into these settings and rebuilds the
		/// query from the chosen sheet.
		/// </summary>
		public void ApplyPromptModel(Excel2PromptModel promptModel)
		{
			// Update properties
			_excludedColumnIndices.Replace(promptModel.ExcludedColumnIndices);
			_excludedRowIndexes.Replace(promptModel.ExcludedRowIndexes);

			// Replace translated display names by real names when user made no changes.
			if (promptModel.DisplayToRealWorkSheetName.TryGetValue(promptModel.WorksheetName,
				out var realWorkSheetName))
				_workSheetName = realWorkSheetName;
			else
				_workSheetName = promptModel.WorksheetName;

			_ignoreEmptyRows = promptModel.IgnoreEmptyRows;

			_overriddenColumnNames.Replace(promptModel.UserDefinedColumnNames);
			_overriddenColumnDataTypes.Replace(promptModel.UserDefinedColumnDataTypes);
			_nameRows.Replace(promptModel.NameRows);

			// The stored type row is one more than the prompt's index, while the prompt's own
			// index is excluded from import; prompt index 0 gives _typeRowIndex 1 and adds 0 to
			// the excluded rows, with no duplicate check.
			if (promptModel.TypeRowIndex != -1)
			{
				_typeRowIndex = promptModel.TypeRowIndex + 1;
				_excludedRowIndexes.Add(promptModel.TypeRowIndex);
			}
			else
				_typeRowIndex = -1;

			// If the password field is left empty, it means we want to remove the password.
			_password = promptModel.Password;

			// Set this last to ensure that all other settings have been applied.
			SqlStatement = GetSqlStatementForWorksheet(_workSheetName);

			// Ensure that columns with intermixed data types are read as strings instead of empty cells.
			_intermixedColumnsAsString = true;
		}

		/// <summary>
		/// Guesses settings for a sheet never seen before: picks a sheet if there is no query,
		/// decides whether the first row is a header, detects column types, and names every column.
		/// Name rows and data types are reset here, but excluded rows are kept.
		/// </summary>
		public void ApplyHeuristics()
		{
			var localColumnNames = new List<string>();
			var foundWorksheets = false;
			_nameRows = new List<int>();
			_overriddenColumnDataTypes = new Dictionary<int, DataType>();

			// Opens a connection to list sheets even when a query already exists; the list is
			// empty if the provider raises an OleDbException.
			var localWorksheetNames = GetUnquotedWorksheetNames();
			// With HDR=No the first reader returns the first row as data, so it can be inspected.
			_firstRowIsHeader = false;
			_intermixedColumnsAsString = true;

			ExcelDataReader reader = null;

			// If we don't have a SQL statement, try to find a worksheet
			if (string.IsNullOrEmpty(SqlStatement))
			{
				var worksheetNameCounter = 0;
				ImportException lastException = null;
				// Tries sheets in listed order and keeps the first one for which a reader can be
				// created.
				while (!foundWorksheets && worksheetNameCounter < localWorksheetNames.Count)
				{
					_workSheetName = localWorksheetNames[worksheetNameCounter];
					SqlStatement = GetSqlStatementForWorksheet(_workSheetName);
					try
					{
						reader = new ExcelDataReader(this);
						foundWorksheets = true;
					}
					catch (ImportException lastCaughtException)
					{
						lastException = lastCaughtException;
					}
					worksheetNameCounter++;
				}

				if (!foundWorksheets)
				{
					// When sheets exist but none could be opened, the last ImportException is
					// rethrown; when the list is empty, the method returns and leaves names and
					// types unset.
					if (lastException != null)
						throw lastException; // Sheets found, but no data or invalid driver.

					return; // No sheets found.
				}
			}
			else
			{
				reader = new ExcelDataReader(this);
			}
			// The result of Read is not checked; only the first row is inspected here.
			reader.Read(); // Note that we don't need to read the entire header.

			// Assume a header until a cell proves otherwise.
			_firstRowIsHeader = true;

			var builtInHeaderColumnCount = 0;
			for (var i = 0; i < reader.FieldCount; i++)
			{
				var value = reader.GetValue(i);

				var columnName = value?.ToString().Trim();
				if (columnName != null && !string.IsNullOrEmpty(columnName))
				{
					// Names are trimmed and made unique against earlier ones, so two "Value" cells
					// give two distinct names.
					localColumnNames.Add(NameString.CreateUniqueName(columnName, localColumnNames));
					// Counts header cells that spell a built-in type name, to spot a type row
					// posing as a header.
					if (IsValidTypeName(columnName))
						++builtInHeaderColumnCount;
				}
				else
				{
					// To avoid duplicate column names later on, no name could be duplicate at this point. That's why we use an empty string.
					localColumnNames.Add(string.Empty);
				}

				// If the first row contains data other than strings, it is assumed that it is not a header.
				if (value != null && DataType.FromImportReaderColumn(reader, i) != DataType.String)
				{
					_firstRowIsHeader = false;
				}
			}
			reader.Close();

			// A row where every cell is a type name is a type row, not a header; with three
			// columns "String", "Integer" and "Date" the count is 3, equal to FieldCount. A blank
			// cell keeps the count below FieldCount.
			if (builtInHeaderColumnCount == reader.FieldCount)
				_firstRowIsHeader = false;

			// Without a header, all names fall back to the generated defaults below.
			if (_firstRowIsHeader == false)
			{
				localColumnNames = new List<string>();
				for (var i = 0; i < reader.FieldCount; i++)
				{
					localColumnNames.Add(string.Empty);
				}
			}
			// A fresh reader is needed because the first was closed; it is created after
			// FirstRowIsHeader is final.
			reader = new ExcelDataReader(this);

			GetColumnTypes(reader);

			for (var i = 0; i < reader.FieldCount; i++)
			{
				// Blank names get the resource's default name formatted with the one-based column
				// number, then made unique.
				if (string.IsNullOrEmpty(localColumnNames[i]))
					localColumnNames[i] = NameString.CreateUniqueName(
						Localization.Format(Resources.DefaultColumnName, i + 1), localColumnNames);
			}
			// A new dictionary is built so that stale indices from an earlier run cannot survive.
			_overriddenColumnNames = new Dictionary<int, string>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                _overriddenColumnNames.Add(i, localColumnNames[i]);
            }
			reader.Close();
		}

		/// <summary>
		/// Removes Excel's quoting from a sheet name; null or empty gives "".
		/// </summary>
		public static string UnquoteExcelName(string excelName)
		{
			if (string.IsNullOrEmpty(excelName))
				return "";

			// A leading ' or " marks a quoted name: the first and last characters are dropped, and
			// the last one is not checked.
			var valueStartIndex = 1;
			var valueEndIndex = excelName.Length - 2;
			var delimiter = excelName[0];
			// Unquoted names are scanned whole, but doubled single quotes are still collapsed.
			if (delimiter != '\'' && delimiter != '"')
			{
				delimiter = '\'';
				valueStartIndex = 0;
				valueEndIndex = excelName.Length - 1;
			}

			var sb = new StringBuilder("");
			for (var i = valueStartIndex; i <= valueEndIndex; i++)
			{
				var c = excelName[i];
				if (c == delimiter)
				{
					sb.Append(c);
					// A doubled delimiter stands for one character; "'My ''Sheet'''" yields "My
					// 'Sheet'".
					if (i < excelName.Length - 1 && excelName[i + 1] == delimiter) i++;
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads the keys that GetObjectData writes; key names and types must stay in step with it.
		/// </summary>
		protected ExcelDataSourceSettings(SerializationInfo info, StreamingContext context)
		{
			_filePath = info.GetString("FilePath");
			_firstRowIsHeader = info.GetBoolean("FirstRowIsHeader");
			_intermixedColumnsAsString = info.GetBoolean("IntermixedColumnsAsString");
			_ignoreEmptyRows = info.GetBoolean("IgnoreEmptyRows");
			_excludedRowIndexes = (List<int>)info.GetValue("ExcludedRowIndexes", typeof(List<int>));
			_excludedColumnIndices = (List<int>)info.GetValue("ExcludedColumnIndices", typeof(List<int>));
			_overriddenColumnNames = (Dictionary<int, string>)info.GetValue("OverriddenColumnNames", typeof(Dictionary<int, string>));
			_overriddenColumnDataTypes = (Dictionary<int, DataType>)info.GetValue("OverriddenColumnDataTypes",
				typeof(Dictionary<int, DataType>));
			// These defaults are overwritten by the values read right after.
			_typeRowIndex = -1;
			_nameRows = new List<int>();
			_workSheetName = info.GetString("WorkSheetName");
			_typeRowIndex = info.GetInt32("TypeRowIndex");
			_nameRows = (List<int>)info.GetValue("NameRows", typeof(List<int>));
			_sqlStatement = info.GetString("SqlStatement");
			// Persistence serialization stores no password, so documents reload with Password null
			// and no password in the connection string.
			if (!context.IsPersistenceSerialization())
			{
				_password = info.GetString("Password");
			}
		}

		/// <summary>
		/// Writes every setting except the password when the context is persistence serialization.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("FilePath", _filePath);
			info.AddValue("FirstRowIsHeader", _firstRowIsHeader);
			info.AddValue("IntermixedColumnsAsString", _intermixedColumnsAsString);
			info.AddValue("IgnoreEmptyRows", _ignoreEmptyRows);
			info.AddValue("ExcludedRowIndexes", _excludedRowIndexes);
			info.AddValue("ExcludedColumnIndices", _excludedColumnIndices);
			info.AddValue("OverriddenColumnNames", _overriddenColumnNames);
			info.AddValue("OverriddenColumnDataTypes", _overriddenColumnDataTypes);
			info.AddValue("WorkSheetName", _workSheetName);
			info.AddValue("TypeRowIndex", _typeRowIndex);
			info.AddValue("NameRows", _nameRows);
			info.AddValue("SqlStatement", _sqlStatement);
			if (!context.IsPersistenceSerialization())
			{
				info.AddValue("Password", _password);
			}
		}

		/// <summary>
		/// Builds the query for a sheet, quoting the name in backticks; "Sheet1$" gives "SELECT
		/// `Sheet1$`.* FROM `Sheet1$`".
		/// </summary>
		public static string GetSqlStatementForWorksheet(string worksheetName)
		{
			Robustness.ValidateArgumentNotNull("worksheetName", worksheetName);
			// Names with a leading space are also wrapped in single quotes inside the backticks.
			if(worksheetName.StartsWith(" ", true, CultureInfo.InvariantCulture))
				worksheetName = "'" + worksheetName + "'";
			return String.Format(CultureInfo.InvariantCulture, "SELECT `{0}`.* FROM `{0}`", worksheetName);
		}

		[DoNotUseOutsideAssembly]
		internal string GetDefaultSql()
		{
			string newSqlStatement = null;
			try
			{
				using (var oleDbConnection = new OleDbConnection(ConnectionString))
				{
					oleDbConnection.Open();

					var dataProvider = DataProviderManager.Create("System.Data.OleDb", oleDbConnection);
					var dataTable = dataProvider.GetTables();
					if (dataTable != null && dataTable.Rows.Count > 0)
						newSqlStatement = GetSqlStatementForWorksheet(UnquoteExcelName(dataTable.Rows[0]["TABLE_NAME"].ToString()));
					oleDbConnection.Close();
				}
			}
			catch (OleDbException)
			{
			}
			return newSqlStatement;
		}

		[DoNotUseOutsideAssembly]
		internal IList<string> GetUnquotedWorksheetNames()
		{
			var worksheetNames = new List<string>();
			try
			{
				using (var oleDbConnection = new OleDbConnection(ConnectionString))
				{
					oleDbConnection.Open();

					var dataProvider = DataProviderManager.Create("System.Data.OleDb", oleDbConnection);
					var dataTable = dataProvider.GetTables();
					if (dataTable != null && dataTable.Rows.Count > 0)
					{
						foreach (System.Data.DataRow dataRow in dataTable.Rows)
						{
							worksheetNames.Add(UnquoteExcelName(dataRow["TABLE_NAME"].ToString()));
						}
					}
					oleDbConnection.Close();
				}
			}
			catch (OleDbException)
			{
			}
			return worksheetNames;
		}
		
		/// <summary>
		/// Seeds each column's type from the first row, then scans up to maxRows rows for a type
		/// row. Dictionary.Add throws on a repeated key, so the dictionary must be empty on entry,
		/// as ApplyHeuristics ensures.
		/// </summary>
		void GetColumnTypes(ExcelDataReader reader)
		{
			reader.Read();

			for (var i = 0; i < reader.FieldCount; i++)
			{
				_overriddenColumnDataTypes.Add(i, DataType.FromImportReaderColumn(reader, i));
			}
			_typeRowIndex = -1;

			// Scan the first rows to find a row that contains a type name for every column.
			for (var rows = 0; rows < maxRows; rows++)
			{
				var typeNamesCount = 0;
				var readerTypeNames = new Dictionary<int, DataType>();

				for(var i = 0; i < reader.FieldCount; i++)
				{
					var value = reader.GetValue(i);

					// A DateTime in year 1899 carries no real date, so the column is treated as
					// time of day.
					if (value != null && value is DateTime
						&& ((DateTime)value).Year == 1899)
					{
						_overriddenColumnDataTypes[i] = DataType.Time;
					}

					// Type-name detection stops once a type row has been found.
					if (value != null && _typeRowIndex < 0)
					{
						var newTypeName = value.ToString().Trim();
						if (IsValidTypeName(newTypeName))
						{
							// "Decimal" is accepted in the sheet but stored as the Currency type.
							if (newTypeName.Equals("Decimal", StringComparison.InvariantCultureIgnoreCase))
							{
								newTypeName = "Currency";
							}

                            try
							{
								// A name that passes IsValidTypeName but that FromName rejects is
								// not counted, so that row cannot become the type row.
								readerTypeNames.Add(i, DataType.FromName(newTypeName));
								typeNamesCount++;
							}
							catch (ArgumentException) { }
						}
					}
				}
				// Only a row where every column yields a type qualifies; its types replace the
				// seeded ones, and the row, counted from the first row read, is excluded from
				// import once.
				if (_typeRowIndex < 0 && typeNamesCount == reader.FieldCount)
				{
					// After this assignment the 1899 time checks on later rows update the detected
					// types.
					_overriddenColumnDataTypes = readerTypeNames;
					_typeRowIndex = rows;
					if (!_excludedRowIndexes.Contains(_typeRowIndex))
						_excludedRowIndexes.Add(_typeRowIndex);
				}
				if (!reader.Read()) break; // Breaks if there are no more rows.
			}
		}

		/// <summary>
		/// Case-insensitive match against the eight type names accepted in a type row.
		/// </summary>
		static bool IsValidTypeName(string typeName)
		{
			var typeNames = new[] { "String", "Integer", "Real", "Date", "Time", "DateTime", "Currency", "Decimal" };
			foreach (var name in typeNames)
			{
				if (name.Equals(typeName, StringComparison.InvariantCultureIgnoreCase))
					return true;
			}
			return false;
		}

		string _filePath;
		bool _firstRowIsHeader;
		bool _intermixedColumnsAsString;
		string _workSheetName;
		List<int> _nameRows = new List<int>();
		const string providerNameJet = "Microsoft.Jet.OLEDB.4.0";
		const string providerNameAce = "Microsoft.ACE.OLEDB.12.0";
		private string _sqlStatement;
		/// <summary>
		/// Only the first 100 rows are scanned for a type row and time columns.
		/// </summary>
		const int maxRows = 100;
		private string _password;
	}

	/// <summary>
	/// File data source for Excel workbooks; all reading goes through its Settings, which are
	/// created or checked before each connection.
	/// </summary>
	[Serializable]
	[PersistenceVersion(1, 0)]
	sealed class ExcelFileDataSource : FileDataSource
	{
		static string providerNameJet = "Microsoft.Jet.OLEDB.4.0";

		[DoNotUseOutsideAssembly]
		internal ExcelFileDataSource()
		{
		}

		public ExcelFileDataSource(string filePath) : base(filePath)
		{
		}

		/// <summary>
		/// A settings object without a query gets the first sheet's query; it stays null if the
		/// workbook cannot be opened.
		/// </summary>
		public ExcelFileDataSource(ExcelDataSourceSettings settings)
		{
			Robustness.ValidateArgumentNotNull(nameof(settings), settings);

			Settings = settings;
			if (string.IsNullOrEmpty(Settings.SqlStatement))
			{
				Settings.SqlStatement = settings.GetDefaultSql();
			}
			FilePath = settings.FilePath;
		}

		/// <summary>
		/// File name without extension, preferring the uploaded name, plus the sheet name when
		/// settings exist; empty for stream origins.
		/// </summary>
		public override string DocumentTitle
		{
			get
			{
				if (DataOriginIsStream)
					return string.Empty;

				var fileName = Path.GetFileNameWithoutExtension(UploadedFileName) ?? Path.GetFileNameWithoutExtension(FilePath);
				return (Settings != null
					? Localization.Format("{0} - {1}", fileName, Settings.WorksheetName)
					: fileName);
			}
		}

		/// <summary>
		/// True only when a non-empty password is set.
		/// </summary>
		internal override bool PassWordRequired
		{
			get
			{
				if (Settings == null)
					return false;
				return !string.IsNullOrEmpty(Settings.Password);
			}
		}

		protected override bool SupportsWebPromptingCore()
		{
			return true;
		}

		/// <summary>
		/// Picks how the prompt and query run in a subprocess: ACE in the default view keeps the
		/// host's bitness, ACE only in the 32-bit view forces 32-bit, and .xls files try Jet the
		/// same way. Null means no subprocess, also when the subprocess service is unavailable.
		/// </summary>
		internal override DataSourceOutOfProcessExecutionInfo GetOutOfProcessExecutionInfo(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			var subprocessService = serviceProvider.GetService<SubprocessService>();
			if (!subprocessService.Available)
				return null;

			// The out-of-process execution in ExcelFileDataSource is using the excel2 prompting. It is supported
			// when the Ace driver is installed, or, for .xls files, when the Jet driver is installed.
			var supportedPromptModelTypes = new List<Type> {typeof(RichExcel2PromptModelWrapper), typeof(BasicExcel2PromptModelWrapper)};

			if (ExcelFileDataSourceFactory.IsAceDriverInstalled(Microsoft.Win32.RegistryView.Default))
			{
				return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.SameBitnessAsHostProcess, supportedPromptModelTypes);
			}

			if (ExcelFileDataSourceFactory.IsAceDriverInstalled(Microsoft.Win32.RegistryView.Registry32))
			{
				return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.Only32Bit, supportedPromptModelTypes);
			}

			if (this.FileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
			{
				if (AccessFileDataSourceFactory.IsJetDriverInstalled(Microsoft.Win32.RegistryView.Default))
				{
					return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.SameBitnessAsHostProcess, supportedPromptModelTypes);
				}

				if (AccessFileDataSourceFactory.IsJetDriverInstalled(Microsoft.Win32.RegistryView.Registry32))
				{
					return new DataSourceOutOfProcessExecutionInfo(DataSourceOutOfProcessExecutionMode.Only32Bit, supportedPromptModelTypes);
				}
			}

			return null;
		}

		/// <summary>
		/// Clipboard data shows the sheet name in brackets when there is one; other data shows a
		/// stream label or the file name with the sheet.
		/// </summary>
		internal override Data.DataOverview.DataSourceNode GetDataOverviewDataSourceNode()
		{
			if (IsDataFromClipboard)
			{
				var name = Elteno.Dxp.Data.Properties.Resources.Clipboard;
				if (Settings != null && !String.IsNullOrEmpty(Settings.WorksheetName))
					name += " (" + Properties.Resources.Excel_WorksheetName + " - " + Settings.WorksheetName + ")";
				return Data.DataOverview.DataSourceNode.Create("Clipboard.svg", name);
			}

			string name2;
			if (DataOriginIsStream)
				name2 = Elteno.Dxp.Data.Properties.Resources.DataTableHistory_DataFromStream;
			else
			{
				var fileName = Path.GetFileName(UploadedFileName) ?? Path.GetFileName(FilePath);
				name2 = (Settings != null
					? Localization.Format("{0} - {1}", fileName, Settings.WorksheetName)
					: fileName);
			}
			return Data.DataOverview.DataSourceNode.TodoFileDataSource(name2);
		}

		internal override void ApplyPromptModel(ICallbackEnabledPromptModel promptModel)
		{
			// The cast throws InvalidCastException for any other prompt model type.
			Settings.ApplyPromptModel(((Excel2PromptModelWrapper)promptModel).Excel2PromptModel);
		}

		internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
		{
			// GetPromptModels is an iterator, so driver checks and heuristics run only when the
			// connection enumerates it.
			var promptModels = GetPromptModels<object>(loadSettings.PromptService, loadSettings.PromptUserService, promptMode, isOutOfProcess: false);
			return DataSourceConnection.CreateConnection2(this, CreateReader, serviceProvider, promptModels);
		}

		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// Every connection must pass load settings, which carry the prompt services.
			throw new InvalidOperationException("The overload with loadsettings should always be called instead");
		}

		internal override DataSourceOutOfProcessConnection ConnectOutOfProcess(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// A null PromptService is passed here because isOutOfProcess short-circuits the
			// IsPromptingAllowed check.
			return DataSourceOutOfProcessConnection.CreateCallbackConnection(ExecuteQueryOutOfProcess,
				GetPromptModels<SerializablePromptRequest>(null, serviceProvider.GetService<IPromptUserService>(), promptMode, isOutOfProcess: true));
		}

		internal override void CopySettings(DataSource dataSource)
		{
			base.CopySettings(dataSource);
			// Both data sources then share one settings object, so a change through either one
			// affects both.
			Settings = ((ExcelFileDataSource)dataSource).Settings;
		}

		/// <summary>
		/// Runs in the subprocess: streams the sheet as SBDF, keeping the column properties in the
		/// metadata.
		/// </summary>
		void ExecuteQueryOutOfProcess(QueryResultWriter wr, int maxRows)
		{
			using (var dataReader = new ExcelDataReader(Settings))
			{
				var dataColumnPropertyList = dataReader.GetDataColumnProperties();
				StdfTableMetadata metadata = DataSourceOutOfProcessConnection.CreateMetadata(dataReader, (i, columnMetadata) => Excel2FileDataSource.TransferColumnProperties(dataColumnPropertyList[i], columnMetadata));

				using (SbdfTableWriter writer = wr.AcquireSbdfTableWriter(metadata))
				{
					// Int32.MaxValue means no row limit, so the overload without a limit is used.
					if (maxRows < Int32.MaxValue)
						DataSourceOutOfProcessConnection.CopyData(dataReader, metadata, writer, maxRows);
					else
						DataSourceOutOfProcessConnection.CopyData(dataReader, metadata, writer);
				}
			}
		}

		/// <summary>
		/// Makes sure Settings match the current file, then yields at most one prompt model. The
		/// answers are applied only when the caller resumes enumeration after the yield, so the
		/// model must be filled in by then.
		/// </summary>
		IEnumerable<T> GetPromptModels<T>(PromptService promptService, IPromptUserService promptUserService, DataSourcePromptMode promptMode, bool isOutOfProcess)
		{
			ValidateDriver();

			var needsPrompt = false;

			// Settings are null when the data source was created from a file path only
			if (Settings == null)
			{
				Settings = new ExcelDataSourceSettings(FilePathInternal, null);
				Settings.ApplyHeuristics();

				needsPrompt = true;
			}
			else
			{
				// A path whose file name matches the stored one, as after reopening a document or
				// uploading, keeps the settings and only updates the path; a different file name
				// rebuilds them and requires a prompt.
				if (Settings.FilePath.Equals(FilePathInternal, StringComparison.CurrentCulture) == false)
				{
					// If the filename is the same, we just set the new path and reuse the existing settings
					// This case occurs at re-opening of documents (and when uploading files on web documents)
					if (Path.GetFileName(FilePathInternal).Equals(Path.GetFileName(Settings.FilePath), StringComparison.CurrentCulture))
						Settings.FilePath = FilePathInternal;
					else
					{
						Settings = new ExcelDataSourceSettings(FilePathInternal, null);
						Settings.ApplyHeuristics();
						needsPrompt = true;
					}
				}
			}

			// All prompts when out of process or when prompting is allowed; RequiredOnly prompts
			// only for settings built just now.
			if ((promptMode == DataSourcePromptMode.All && (isOutOfProcess || promptService.IsPromptingAllowed))
				|| (promptMode == DataSourcePromptMode.RequiredOnly && needsPrompt))
			{
				var promptModel = Excel2PromptModelWrapper.Create(promptUserService, Settings);
				if (promptModel != null)
				{
					if (isOutOfProcess)
					{
						var request = new SerializablePromptRequest(promptModel, null);
						yield return (T)(object)request;
						// After resumption the answers come from the request's model, which may be
						// a different instance from the one yielded.
						Settings.ApplyPromptModel(((Excel2PromptModelWrapper)request.PromptModel).Excel2PromptModel);
						yield break;
					}
					else
					{
						yield return (T)(object)promptModel;
						Settings.ApplyPromptModel(promptModel.Excel2PromptModel);
					}
				}
			}
		}

		DataRowReader CreateReader(IServiceProvider serviceProvider)
		{
			// Each call opens a new reader from the current settings, so prompt changes apply to
			// the next load.
			ExcelDataReader dataReader = new ExcelDataReader(Settings);

			return DataRowReader.CreateReader(dataReader,
				dataReader.GetDataColumnProperties(),
				new ResultProperties(),
				LoadReport,
				CreateOrigin());
		}

		ExcelFileDataSource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			Settings = (ExcelDataSourceSettings)info.GetValue("Settings", typeof(ExcelDataSourceSettings));
		}

		internal override string FileTypeDescription
		{
			get { return Elteno.Dxp.Data.Properties.Resources.FileTypeDescription_Excel; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Settings", Settings, typeof(ExcelDataSourceSettings));
		}

		[DoNotUseOutsideAssembly]
		internal override bool NeedsSingleThreadedAccess()
		{
			// Always true for Excel files.
			return true;
		}

		public ExcelDataSourceSettings Settings { get; set; }

		public override bool IsLinkable => base.IsLinkable;

		/// <summary>
		/// Passes when Jet or ACE is registered in the default view; otherwise it throws an
		/// ImportException naming the Jet provider. ACE registered only in the 32-bit view does not
		/// pass.
		/// </summary>
		static void ValidateDriver()
		{
			if (ExcelFileDataSourceFactory.IsJetDriverInstalled(Microsoft.Win32.RegistryView.Default)) return;
			if (ExcelFileDataSourceFactory.IsAceDriverInstalled(Microsoft.Win32.RegistryView.Default)) return;

			ImportException error = new ImportException(
				Localization.FormatInvariant(
				"Required Excel OLE DB provider '{0}' not installed.", providerNameJet));
			error.SetUserMessage(Localization.Format(
				Elteno.Dxp.Data.Properties.Resources.Import_OleDbProviderNotFound,
				providerNameJet, Elteno.Dxp.Data.Properties.Resources.Import_OleDb_DatabaseTypeExcel));
			throw error;
		}
	}

	[DoNotUseOutsideAssembly]
	sealed class ExcelFileDataSourceFactory : FileDataSourceFactory<ExcelFileDataSource>
	{
		const string providerNameJet = "Microsoft.Jet.OLEDB.4.0";
		const string providerNameAce = "Microsoft.ACE.OLEDB.12.0";

		public ExcelFileDataSourceFactory()
			: base(DataSourceTypeIdentifiers.ExcelFileDataSource,
				Framework.Licenses.LicensedFeatures.OpenFileData)
		{
		}

		/// <summary>
		/// .xlsb is offered only when ACE is registered in either view; .xls is always offered.
		/// </summary>
		internal override IList<SupportedFileExtension> SupportedFileExtensions
		{
			get
			{
				List<SupportedFileExtension> extensions = new List<SupportedFileExtension>();
				if (IsAceDriverInstalled())
				{
					extensions.Add(new SupportedFileExtension(Elteno.Dxp.Data.Properties.Resources.FileTypeDescription_Excel, "xls", "xlsb"));
				}
				else
				{
					extensions.Add(new SupportedFileExtension(Elteno.Dxp.Data.Properties.Resources.FileTypeDescription_Excel, "xls"));
				}
				return extensions;
			}
		}

		protected override int GetFileFormatMatchCore(string fileName)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
		}

		/// <summary>
		/// Matches on extension only and never reads the stream: 50 for .xls, 50 for .xlsb with
		/// ACE, otherwise 0.
		/// </summary>
		internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read)
		{
			Robustness.ValidateArgumentNotNull(nameof(fileName), fileName);
			if (fileName.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
				return 50;

			if (IsAceDriverInstalled() && fileName.EndsWith(".xlsb", StringComparison.OrdinalIgnoreCase))
				return 50;

			return 0;
		}

		internal override DataSource Create()
		{
			return new ExcelFileDataSource();
		}

		internal override FileDataSource Create(IFileHandle fileHandle)
		{
			// The data source reads from a temporary file created from the handle.
			return CreateFromTempFile(fileHandle, (filePath => new ExcelFileDataSource(filePath)));
		}

		internal override bool CanCreateDataSourceInWebClient()
		{
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal static bool IsJetDriverInstalled(Microsoft.Win32.RegistryView view)
		{
			return ComUtilities.ServerInstalled(providerNameJet, view);
		}

		[DoNotUseOutsideAssembly]
		internal static bool IsAceDriverInstalled()
		{
			return IsAceDriverInstalled(Microsoft.Win32.RegistryView.Default) || IsAceDriverInstalled(Microsoft.Win32.RegistryView.Registry32);
		}

		[DoNotUseOutsideAssembly]
		internal static bool IsAceDriverInstalled(Microsoft.Win32.RegistryView view)
		{
			return ComUtilities.ServerInstalled(providerNameAce, view);
		}
	}
}
