/*
 * A service provider that can also report whether an adapter type identifier is available.
 */
using System;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Libraries {

	[DataAccessApi]
	public interface IAdapterLibraryFactoryContext : IServiceProvider {

		bool IsAdapterAvailable(DataAdapterTypeIdentifier typeId);
	}
}
