 namespace Elteno.Dxp.Data.Import
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Data.DataOverview;

	/// <summary>
	/// A dynamic data source with a title that provides no columns and no rows.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(3, 0)]
	internal class EmptyDataSource : DataSource
	{
		/// <summary>
		/// Stored only so it can be persisted and shown in the data overview; it has no effect on
		/// the data that is produced.
		/// </summary>
		private string title;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmptyDataSource"/> class.
		/// </summary>
		/// <param name="title">The title, for instance the filename.</param>
		public EmptyDataSource(string title)
		{
			this.title = title;
		}

		/// <summary>
		/// Performs the work of connecting to the data source.
		/// </summary>
		/// <param name="serviceProvider">The service provider to use when connecting</param>
		/// <param name="promptMode">Whether to allow showing UI to complete the connection</param>
		/// <returns>DataSourceConnection if successful; null if no connection could be created</returns>
		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// The service provider is ignored and each query gets a new reader with default result
			// properties.
			return DataSourceConnection.CreateConnection2(this, new QueryExecutor2(serviceProvider1 => new EmptyDataRowReader()), serviceProvider);
		}

		/// <inheritdoc />
		internal override DataOrigin CreateOrigin()
		{
			// Marked temporary because no external data sits behind this source.
			return DataOrigin.Temporary;
		}

		/// <summary>
		/// Gets whether the DataSource is linkable or not.
		/// </summary>
		public override bool IsLinkable { get { return false; } }

		/// <summary>
		/// Private is sufficient here because the serializer finds this constructor by reflection.
		/// </summary>
		private EmptyDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The "Title" key must match the one written in GetObjectData.
			this.title = info.GetString("Title");
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			// The title is shown in place of a real data source description.
			return DataSourceNode.TodoGeneralDataSource(this.title);
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to be populated with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base state has to be written first so that it matches the base constructor call made
			// when deserializing.
			base.GetObjectData(info, context);
			info.AddValue("Title", this.title);
		}
	}
}
