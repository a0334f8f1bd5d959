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
		Web
	}
}
