namespace Elteno.Dxp.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// A class that can be used to construct a report detailing the result of importing data into a data set.
	/// </summary>
	[ApiVersion("2.1.0")]
	public class PartialDataLoadReport
	{
		/// <summary>
		/// Holds the names of columns already reported, so an error repeated over many rows adds
		/// only one entry.
		/// </summary>
		private readonly Set<string> columnsWithError;
		private readonly List<DataLoadReport.Item> items;

		private readonly Dictionary<string, string> additionalInformationDictionary;

		/// <summary>
		/// Each thread keeps its own stack of active reports, so nested BeginUse scopes on one
		/// thread report to the innermost one.
		/// </summary>
		[ThreadStatic]
		private static Stack<PartialDataLoadReport> loadReports;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PartialDataLoadReport"/> class
		/// </summary>
		internal PartialDataLoadReport()
		{
			this.items = new List<DataLoadReport.Item>();
			this.columnsWithError = new Set<string>();
			this.additionalInformationDictionary = new Dictionary<string, string>();
		}

		[DoNotUseOutsideAssembly]
		internal PartialDataLoadReport(PartialDataLoadReport other)
		{
			this.items = new List<DataLoadReport.Item>(other.items);
			this.columnsWithError = new Set<string>(other.columnsWithError);
			this.additionalInformationDictionary = new Dictionary<string, string>(other.additionalInformationDictionary);
		}

		/// <summary>
		/// Merges another load report into this report
		/// </summary>
		/// <param name="other">The other report to merge into this report</param>
		[DoNotUseOutsideAssembly]
		internal void Add(PartialDataLoadReport other)
		{
			this.items.AddRange(other.items);
			this.columnsWithError.AddRange(other.columnsWithError);
			// Merging adds the other report's items after this report's own, keeping their order.
			this.additionalInformationDictionary.AddRange<string, string>(other.additionalInformationDictionary);
		}

		/// <summary>
		/// Gets the items of this report
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IList<DataLoadReport.Item> Items
		{
			get
			{
				return this.items;
			}
		}

		/// <summary>
		/// Gets the additional information dictionary containing any additional information
		/// about the data reads.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Dictionary<string, string> AdditionalInformationDictionary
		{
			get
			{
				return this.additionalInformationDictionary;
			}
		}

		/// <summary>
		/// Adds a notice to the load report
		/// </summary>
		/// <param name="message">The notice message</param>
		[ApiVersion("2.1.0")]
		public void AddNotice(string message)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			this.items.Add(new DataLoadReport.Item(message, "Notice"));
		}

		/// <summary>
		/// Adds a warning to the load report
		/// </summary>
		/// <param name="message">The warning message</param>
		[ApiVersion("2.1.0")]
		public void AddWarning(string message)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			this.items.Add(new DataLoadReport.Item(message, "Warning"));
		}

		/// <summary>
		/// Adds an error to the load report
		/// </summary>
		/// <param name="message">The error message</param>
		[ApiVersion("2.1.0")]
		public void AddError(string message)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("message", message);
			this.items.Add(new DataLoadReport.Item(message, "Error"));
		}

		/// <summary>
		/// Add a list of items to this report.
		/// </summary>
		/// <param name="items"></param>
		[DoNotUseOutsideAssembly]
		internal void AddItems(IList<DataLoadReport.Item> items)
		{
			Robustness.ValidateArgumentNotNull(nameof(items), items);
			this.items.AddRange(items);
		}

		/// <summary>
		/// Add or replace entries in the additional information dictionary of the report.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="information"></param>
		internal void AddAdditionalInformation(string key, string information)
		{
			if (this.additionalInformationDictionary.ContainsKey(key))
			{
				this.additionalInformationDictionary[key] = information;
			}
			else
			{
				this.additionalInformationDictionary.Add(key, information);
			}
		}

		/// <summary>
		/// Adds a warning if the column was renamed in any way to fit the Elteno naming scheme
		/// </summary>
		/// <param name="suggestedName">The name of the column / label</param>
		/// <param name="uniqueName">The name returned by the function that performed the adjustment</param>
		/// <param name="nameClashed">Whether or not caused a name clash</param>
		internal void WarnIfRenamed(string suggestedName, string uniqueName, bool nameClashed)
		{
			if (nameClashed)
			{				
				this.AddWarning(Localization.Format(Properties.Resources.NameCollisionWarning, suggestedName, uniqueName));
				return;
			}

			// check whether the provided column name was modified in any way to match the rules of a Elteno column name
			if (!suggestedName.Equals(uniqueName, StringComparison.OrdinalIgnoreCase))
			{
				this.AddWarning(Localization.Format(Properties.Resources.NameTrimmedAndNormalizedWarning, suggestedName, uniqueName));
			}
		}

		[DoNotUseOutsideAssembly]
		internal void AddErrorOncePerColumn(string columnName, string error)
		{
			// An empty or null error text is not recorded, so the column can still report a real
			// error later.
			if (!string.IsNullOrEmpty(error) && !this.columnsWithError.Contains(columnName))
			{
				// Just remember that we have already been here. So we can skip reporting the error for every row with errors.
				this.columnsWithError.Add(columnName);
				this.AddError(Localization.FormatInvariant(Properties.Resources.ColumnContainedError, columnName, error));
			}
		}	

		/// <summary>
		/// Each call must be disposed in reverse order. A null report is not pushed, and its
		/// context pops nothing, which keeps the stack balanced.
		/// </summary>
		internal static IDisposable BeginUse(PartialDataLoadReport loadReport)
		{
			if(loadReport != null)
			{
				if(loadReports == null)
				{
					loadReports = new Stack<PartialDataLoadReport>();
				}

				loadReports.Push(loadReport);
			}

			return new LoadReportContext(loadReport);
		}

		internal static void ReportErrorToCurrentReport(string error)
		{
			// Peek on an empty stack would throw, but the stack is set to null once it empties, so
			// outside any scope the error is dropped.
			PartialDataLoadReport loadReport = loadReports?.Peek();
			loadReport?.AddError(error);
		}

		private class LoadReportContext : IDisposable
		{
			private readonly PartialDataLoadReport loadReport;

			public LoadReportContext(PartialDataLoadReport loadReport)
			{
				this.loadReport = loadReport;
			}

			public void Dispose()
			{
				if (this.loadReport != null)
				{
					PartialDataLoadReport current = loadReports.Pop();

					// The empty stack is dropped so the thread does not keep it once the last
					// scope ends.
					if (!loadReports.Any())
					{
						loadReports = null;
					}
				}
			}
		}
	}
}
