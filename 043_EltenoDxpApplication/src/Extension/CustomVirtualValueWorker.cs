using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// An abstract class for creating sub classes that performs calculations based on the input data.
	/// </summary>
	/// <typeparam name="TModel">The CustomVirtualColumnProducer implemented to calculate values for input data.</typeparam>
	[ApiExtendable]
	[ApiVersion("2.2.0")]
	public abstract class CustomVirtualValueWorker<TModel> : VirtualValueWorker<TModel>
		where TModel : CustomVirtualColumnProducer
	{
		/// <summary>
		/// Adds nothing beyond the base worker. It exists to restrict TModel to custom virtual
		/// column producers.
		/// </summary>
		[ApiVersion("2.2.0")]
		protected CustomVirtualValueWorker()
		{
		}
	}
}
