/*
 * Mutable builder that holds Teradata connection settings, builds an adapter from them and loads
 * the settings back from an existing adapter.
 */
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
	internal sealed class TeradataAdapterBuilder : DataAdapterBuilder<TeradataAdapter>
	{
		/// <summary>
		/// Starts from the settings an empty connection information builder produces.
		/// </summary>
		public TeradataConnectionInformation ConnectionInformation { get; set; } = new TeradataConnectionInformationBuilder().Build();

		protected override TeradataAdapter BuildTypedCore()
		{
			return new TeradataAdapter(ConnectionInformation);
		}

		protected override void LoadCore(TeradataAdapter adapter)
		{
			this.ConnectionInformation = adapter.ConnectionInformation;
		}
	}
}
