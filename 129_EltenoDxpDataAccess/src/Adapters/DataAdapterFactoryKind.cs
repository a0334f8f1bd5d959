using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters {

	/// <summary>
	/// The broad kind of source a data adapter factory serves.
	/// </summary>
	[DataAccessApi]
	public enum DataAdapterFactoryKind {
		Relational,
		Cube,
		Streaming,
		Web,
		/// <summary>A source with its own connector (not SQL over a driver).</summary>
		Custom,
		/// <summary>An enterprise application that holds business data.</summary>
		EnterpriseData,
		/// <summary>A source of tables.</summary>
		Tabular,
		/// <summary>An OData service.</summary>
		OData
	}
}
