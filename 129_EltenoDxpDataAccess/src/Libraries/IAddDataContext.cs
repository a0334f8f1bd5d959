/*
 * Adds a new connection for a data adapter, with options that may be null.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;

#nullable enable

namespace Elteno.Dxp.Data.Access.Libraries {

	[DataAccessApi]
	public interface IAddDataContext {

		void AddNewConnection(DataAdapter adapter, NewConnectionOptions? options);
	}
}
