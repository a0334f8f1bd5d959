using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A mutable representation of the information about a query execution.
	/// </summary>
	[DataAccessApi]
	public sealed class MutableQueryExecutionInfo
	{
		/// <summary>
		/// Gets or sets  the data source type for this execution. 
		/// </summary>
		public Adapters.DataAdapterTypeIdentifier DataSourceType { get; set; }

		/// <summary>
		/// Gets the context for the data source on which the query is to be executed.
		/// </summary>
		public ReadOnlyAttributes LogContext { get; set; }

		/// <summary>
		/// Gets the information about the Data Source on which the query is to be executed.
		/// </summary>
		public ReadOnlyAttributes DataSourceInfo { get; set; }

		/// <summary>
		/// Gets the KnownKey that this request applies to.
		/// </summary>
		public ReadOnlyAttributes KnownKeyLookup { get; set; }

		/// <summary>
		/// Gets the query string.
		/// </summary>
		public string QueryString { get; set; }

		/// <summary>
		/// Gets the query parameters.
		/// </summary>
		public IReadOnlyList<QueryParameterInfo> QueryParameters { get; set; }

		/// <summary>
		/// Converts this mutable instance into an immutable <see cref="QueryExecutionInfo"/>.
		/// </summary>
		public QueryExecutionInfo AsImmutable()
		{
			// A missing KnownKeyLookup becomes an empty attribute set; the other properties pass
			// through even if null.
			return new QueryExecutionInfo(QueryString, QueryParameters, DataSourceType, LogContext, DataSourceInfo, KnownKeyLookup ?? new ReadOnlyAttributes());
		}
	}
}
