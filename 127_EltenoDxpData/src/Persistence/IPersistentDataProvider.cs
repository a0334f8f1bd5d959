using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// An interface to customize the data pool content saved. 
	/// Data producers and cacheables that implement this interface will 
	/// be able to add custom data pool contents, like files or data pool index chains, 
	/// before data points to the data are written. 
	/// It will also be used on Copy to be able to create a copy of the custom data pool 
	/// contents.
	/// </summary>
	internal interface IPersistentDataProvider
	{
		/// <summary>
		/// Method called before data points are written. 
		/// The container gives the custom data provider the option
		/// to add any number of arbitrary dat pool contents.
		/// </summary>
		/// <param name="container">Data pool contents container.</param>
		void GetPersistentData(PersistentDataContainerBuilder container);
	}
}
