/*
 * Holds an immutable record of one executed query: its text, its parameters, its data source type
 * and three attribute sets. The constructor rejects a null or empty query string and null
 * attribute sets, but turns null parameters into an empty list. Analysis, Visualization and
 * Operation each read one fixed key from LogContext and return an empty string when the key is
 * missing. GetAnalysisNameWithoutLocalPath builds on Analysis, and AsMutable copies the values
 * into a MutableQueryExecutionInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// This class holds information about queries that has been executed by the
	/// Data Access layer. Events of this type are triggered from a background
	/// thread, so it is very important that this class and all related classes
	/// and properties are immutable.
	/// </summary>
	[ImmutableObject(true)]
	[DataAccessApi]
	public sealed class QueryExecutionInfo
	{
		internal QueryExecutionInfo(string queryString, IEnumerable<QueryParameterInfo> queryParameters, DataAdapterTypeIdentifier dataSourceType, ReadOnlyAttributes logContext, ReadOnlyAttributes dataSourceInfo, ReadOnlyAttributes knownKeyLookup)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("queryString", queryString);
			Robustness.ValidateArgumentNotNull("dataSourceType", dataSourceType);
			Robustness.ValidateArgumentNotNull("logContext", logContext);
			Robustness.ValidateArgumentNotNull("dataSourceInfo", dataSourceInfo);
			Robustness.ValidateArgumentNotNull("knownKeyLookup", knownKeyLookup);

			QueryString = queryString;
			// Copying into a new list means later changes to the caller's sequence do not show up
			// here, and AsReadOnly stops callers from casting back and editing it.
			QueryParameters = (queryParameters == null ? new List<QueryParameterInfo>() : new List<QueryParameterInfo>(queryParameters)).AsReadOnly();

			DataSourceType = dataSourceType;
			LogContext = logContext;
			KnownKeyLookup = knownKeyLookup;
			DataSourceInfo = dataSourceInfo;
		}

		public DataAdapterTypeIdentifier DataSourceType { get; }
		public ReadOnlyAttributes LogContext { get; }
		public ReadOnlyAttributes KnownKeyLookup { get; }
		public ReadOnlyAttributes DataSourceInfo { get; }

		public string QueryString { get; }
		public IEnumerable<QueryParameterInfo> QueryParameters { get; }

		/// <summary>
		/// LogContext lookups ignore case, so a key stored as "documentpath" is still found.
		/// </summary>
		public string Analysis => LogContext.TryGetValue("DocumentPath", out var value) ? value : string.Empty;

		public string Visualization => LogContext.TryGetValue("Visualization", out var value) ? value : string.Empty;

		public string Operation => LogContext.TryGetValue("Operation", out var value) ? value : string.Empty;

		public string GetAnalysisNameWithoutLocalPath()
		{
			var analysisPath = Analysis;
			// A path that starts with "/" is returned whole. Any other path is cut down to its
			// file name, so "dir/report.dxp" becomes "report.dxp". If FileInfo throws, for example
			// on an empty Analysis, the value is returned unchanged.
			if (!analysisPath.StartsWith("/", StringComparison.Ordinal))
			{
				try
				{
					analysisPath = new FileInfo(analysisPath).Name;
				}
				catch
				{
					// Ignore if path contains invalid characters
				}
			}

			return analysisPath;
		}

		public MutableQueryExecutionInfo AsMutable()
		{
			// QueryParameters is not among the values set on the mutable copy.
			return new MutableQueryExecutionInfo { QueryString = QueryString, DataSourceType = DataSourceType, LogContext = LogContext, DataSourceInfo = DataSourceInfo, KnownKeyLookup = KnownKeyLookup };
		}
	}
}
