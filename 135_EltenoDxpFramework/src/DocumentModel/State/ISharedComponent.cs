using System.Linq;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Components that can be deduplicated through a SharedComponentFactory and carry per-session
	/// overrides.
	/// </summary>
	interface ISharedComponent
	{
		/// <summary>
		/// Converts this instance to a shared component.
		/// 
		/// Must not contain references to other instances that are whole classes of partial components.
		/// Must not contain references to shared components that refer to the whole class.
		/// 
		/// Components must recursively be made shared to avoid breakage when session overrides are removed.
		/// </summary>
		/// <returns>A shared component.</returns>
		ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory);

		/// <summary>
		/// This method is called when this instance is selected from a shared component factory.
		/// 
		/// Components must recursively be made shared to avoid breakage when session overrides are removed.
		/// </summary>
		/// <returns>A shared component.</returns>
		ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory);

		/// <summary>
		/// This method is called when this component shared is removed.
		/// </summary>
		void RemoveSessionOverrides();
	}
}
