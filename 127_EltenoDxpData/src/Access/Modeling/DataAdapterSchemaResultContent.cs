using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access.Modeling
{
	/// <summary>
	/// The result content used when asking a data adapter to get a database schema.
	/// </summary>
	internal sealed class DataAdapterSchemaResultContent
	{
		#region Fields

		/// <summary>
		/// Both values are stored as given and returned unchanged; the type only carries the two
		/// results together.
		/// </summary>
		private readonly IReadOnlyList<TableIdentifier> sourceTables;
		private readonly AdapterDataSchema adapterDataSchema;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAdapterSchemaResultContent"/> class.
		/// </summary>
		/// <param name="sourceTables">Information about the tables in the specified schema. See <see cref="SourceTables"/>.</param>
		/// <param name="adapterDataSchema">The DB schema. See <see cref="Schema"/>.</param>
		internal DataAdapterSchemaResultContent(IReadOnlyList<TableIdentifier> sourceTables, AdapterDataSchema adapterDataSchema)
		{
			this.sourceTables = sourceTables;
			this.adapterDataSchema = adapterDataSchema;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets information about the tables in the specified schema.
		/// </summary>
		public IReadOnlyList<TableIdentifier> SourceTables
		{
			get { return this.sourceTables; }
		}
		
		/// <summary>
		/// Gets the schema.
		/// </summary>
		public AdapterDataSchema Schema
		{
			get { return this.adapterDataSchema; }
		}
		#endregion
	}
}
