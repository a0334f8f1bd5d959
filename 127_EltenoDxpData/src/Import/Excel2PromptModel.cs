/*
 * Holds an editable copy of Excel import settings for a prompt dialog. Either constructor copies
 * the lists and dictionaries out of a settings object, so edits made here leave that object
 * unchanged. The collections are returned by reference, not copied, and callers such as the
 * preview table change them in place. Preview rows come from a delegate supplied through
 * SetCallbacks, which must run before LoadPreviewTable and again after deserialization, because
 * the delegate is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	[NotPersisted]
	[Serializable]
	internal sealed class Excel2PromptModel
	{
		public Excel2PromptModel(Excel2DataSourceSettings settings)
		{
			ignoreEmptyRows = settings.IgnoreEmptyRows;
			this.workSheetName = settings.WorksheetName;
			this.filePath = settings.FilePath;
			excludedColumnIndices = new List<int>(settings.ExcludedColumnIndices);
			excludedRowIndexes = new List<int>(settings.ExcludedRowIndexes);
			userDefinedColumnNames = new Dictionary<int, string>(settings.UserDefinedColumnNames);
			userDefinedColumnDataTypes = new Dictionary<int, DataType>(settings.UserDefinedColumnDataTypes);
			// A stored index other than -1 is shifted down by one, so 3 becomes 2, while -1 keeps
			// meaning no type row.
			this.typeRowIndex = settings.TypeRowIndex != -1 ? settings.TypeRowIndex - 1 : -1;
			this.hasTypeRow = settings.HasTypeRow;
			this.nameRows = new List<int>(settings.NameRows);

			worksheetNames = new List<string>(settings.WorksheetNames);
			this.password = settings.Password;
			this.IncludeColumnIndexProperty = settings.IncludeColumnIndexProperty;
		}
		public Excel2PromptModel(ExcelDataSourceSettings settings)
		{
			ignoreEmptyRows = settings.IgnoreEmptyRows;
			this.workSheetName = settings.WorksheetName;
			this.filePath = settings.FilePath;
			excludedColumnIndices = new List<int>(settings.ExcludedColumnIndices);
			excludedRowIndexes = new List<int>(settings.ExcludedRowIndexes);
			userDefinedColumnNames = new Dictionary<int, string>(settings.OverriddenColumnNames);
			userDefinedColumnDataTypes = new Dictionary<int, DataType>(settings.OverriddenColumnDataTypes);
			this.typeRowIndex = settings.TypeRowIndex != -1 ? settings.TypeRowIndex - 1 : -1;
			// Only the Excel2 settings carry a type-row flag, so a model built from these settings
			// never reports one.
			this.hasTypeRow = false;
			this.nameRows = new List<int>(settings.NameRows);

			worksheetNames = new List<string>();
			foreach (string name in settings.GetUnquotedWorksheetNames()) // iterate to remove the trailing $ from the name
			{
				if (name.EndsWith("$", StringComparison.OrdinalIgnoreCase))
				{
					// The name is listed without its trailing "$" and remembered in
					// DisplayToRealWorkSheetName, so "Sheet1$" shows as "Sheet1" and maps back.
					// The selected worksheet is trimmed the same way so it still matches an entry
					// in the list.
					var cutter = name.Substring(0, name.Length - 1);
					DisplayToRealWorkSheetName.Add(cutter, name);
					if (name.Equals(workSheetName, StringComparison.OrdinalIgnoreCase))
						workSheetName = cutter;
					worksheetNames.Add(cutter);
				}
				else
					worksheetNames.Add(name);
			}

			// IncludeColumnIndexProperty is not set here, so it keeps its default of false.
			this.password = settings.Password;
		}

		/// <summary>
		/// If the model should include column index property in the data reader.
		/// </summary>
		public bool IncludeColumnIndexProperty { get; set; }

		/// <summary>
		/// gets or sets a value indicating if empty rows should be ignored.
		/// </summary>
		public bool IgnoreEmptyRows
		{
			get { return ignoreEmptyRows; }
			set { ignoreEmptyRows = value; }
		}

		///<summary>
		/// Gets or sets the worksheet name.
		///</summary>
		public string WorksheetName
		{
			get { return workSheetName; }
			set { workSheetName = value; }
		}

		///<summary>
		/// The filepath
		///</summary>
		public string FilePath
		{
			get { return filePath; }
		}

		/// <summary>
		/// Returned by reference, so adding or removing indices through this list changes the model
		/// itself.
		/// </summary>
		public List<int> ExcludedColumnIndices
		{
			get { return excludedColumnIndices; }
		}

		public List<int> ExcludedRowIndexes
		{
			get { return excludedRowIndexes; }
		}

		public Dictionary<int, string> UserDefinedColumnNames
		{
			get { return userDefinedColumnNames; }
		}

		public Dictionary<int, DataType> UserDefinedColumnDataTypes
		{
			get { return userDefinedColumnDataTypes; }
		}

		public int TypeRowIndex
		{
			get { return typeRowIndex; }
			set { typeRowIndex = value; }
		}

		public List<int> NameRows
		{
			get { return nameRows; }
		}

		public List<string> WorksheetNames
		{
			get { return worksheetNames; }
		}

		public string Password
		{
			get { return password; }
		}

		/// <summary>
		/// Filled only by the ExcelDataSourceSettings constructor and stays empty for Excel2
		/// settings.
		/// </summary>
		public Dictionary<string, string> DisplayToRealWorkSheetName
		{
			get { return displayToRealWorkSheetName; }
		}

		public bool HasTypeRow
		{
			get { return hasTypeRow; }
		}

		/// <summary>
		/// Passes maxRows straight to the delegate from SetCallbacks. If SetCallbacks has not run,
		/// the delegate is null and this throws NullReferenceException.
		/// </summary>
		public DataRowReader LoadPreviewTable(int maxRows)
		{
			return dataLoadCallback(maxRows);
		}

		public void SetCallbacks(IPromptModelCallbacks callbacks)
		{
			dataLoadCallback = callbacks.ReadData;
		}

		private readonly Dictionary<string, string> displayToRealWorkSheetName = new Dictionary<string, string>();
		private readonly string filePath;
		private readonly string password;
		private readonly List<int> excludedColumnIndices;
		private readonly List<int> excludedRowIndexes;
		private readonly Dictionary<int, string> userDefinedColumnNames;
		private readonly Dictionary<int, DataType> userDefinedColumnDataTypes;
		private readonly List<int> nameRows;
		private readonly List<string> worksheetNames;
		private readonly bool hasTypeRow;
		private bool ignoreEmptyRows;
		private int typeRowIndex;
		/// <summary>
		/// Not serialized, so a deserialized model has no loader until SetCallbacks runs again.
		/// </summary>
		[NonSerialized] private Func<int, DataRowReader> dataLoadCallback;
		private string workSheetName;
	}
}
