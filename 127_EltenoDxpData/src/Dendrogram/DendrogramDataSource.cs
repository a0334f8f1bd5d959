using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Dendrogram;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Data.Dendrogram
{
	/// <summary>
	/// Information about the source of a data table produced by a dendrogram
	/// </summary>
	[Serializable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistanceCompatibilityDocumentIndependent]
	internal sealed class DendrogramDataSource : DataSource
	{
		private readonly string historyDescription;

		/// <summary>
		/// Only the history description survives serialization; a deserialized instance has a null
		/// view and cannot be connected.
		/// </summary>
		[NonSerialized]
		private readonly CxxViewResult view;

		/// <summary>
		/// Creates a new instance of a <see cref="DendrogramDataSource"/>
		/// </summary>
		/// <param name="view">				The view (data source)</param>
		/// <param name="historyDescription">The data history description</param>
		public DendrogramDataSource(CxxViewResult view, string historyDescription)
		{
			this.view = view;

			this.historyDescription = historyDescription;
		}

		/// <summary>
		/// The finalizer releases the view because this source holds it for its whole lifetime; it
		/// runs whether or not the view is null-checked elsewhere.
		/// </summary>
		~DendrogramDataSource()
		{
			if (view != null)
				view.Dispose();
		}

		/// <summary>
		/// Used to deserialize an instance of this class
		/// </summary>
		private DendrogramDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.historyDescription = info.GetString("historyDescription");
		}

		/// <summary>
		/// Called when serializing evdc objects
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("historyDescription", this.historyDescription);
		}

		internal override DataSource Clone()
		{
			// The clone gets its own copy of the underlying view, so finalizing either instance
			// never disposes the view the other still reads.
			var clone = new DendrogramDataSource(
				view: view?.CloneUnderlyingView(),
				historyDescription: historyDescription)
			{
				IsPromptingAllowed = IsPromptingAllowed,
				ReuseSettingsWithoutPrompting = ReuseSettingsWithoutPrompting,
			};

			return clone;
		}

		internal override DataHistoryBuilder GenerateDataHistory(IDictionary<Guid, DataExecutionInfo> transformationNotifications)
		{
			return DataHistoryBuilder.Create(Resources.DataTableHistory_Description, this.historyDescription);
		}

		/// <summary>
		/// Returns false, because dendrogram rows won't be "joinable" in the same predictable way as rows from regular baseline executions.
		/// </summary>
		public override bool IsLinkable
		{
			get { return false; }
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			return DataSourceNode.TodoGeneralDataSource("Dendrogram data source");
		}

		internal override DataOrigin CreateOrigin()
		{
			// Rows come from an existing clustering result and add no column origins, so creating
			// an origin is an error.
			throw ExceptionHelper.InvalidOperation("Does not create new column origins so no new dataorigin needed or possible");
		}

		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			if (this.view == null)
			{
				throw ExceptionHelper.InvalidOperation("The dendrogram datasource does not support reading data after serialization");
			}

			// The reader does not own the view; the view stays owned by this source and is
			// disposed only by its finalizer.
			return DataSourceConnection.CreateConnection2(this, new QueryExecutor2(sp => CxxViewReader.CreateNonOwningReader(this.view, null)), serviceProvider);
		}
	}
}
