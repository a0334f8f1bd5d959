using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Base class for custom implementations of the <see cref="ValueRenderer"/> contract.
	/// </summary>
	[ApiExtendable]
	[ApiVersion("2.2.0")]
	public abstract class CustomValueRenderer : ValueRenderer
	{
		/// <summary>
		/// Constructor used by the custom value renderer implementation.
		/// Only the Elteno application itself needs to construct instances of this class.
		/// All other clients should use <see cref="CustomValueRendererFactory{TRenderer,TSettings}.CreateRenderer(IServiceProvider,ValueRendererSettings)"/>.
		/// </summary>
		[ApiVersion("2.2.0")]
		protected CustomValueRenderer()
		{
		}
	}
}
