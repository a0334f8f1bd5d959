/*
 * Gives the tables chosen for selection as read-only table identities.
 */
using System.Collections.ObjectModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters {
	[DataAccessApi]
	public interface ITableSelectionViewModel {

		ReadOnlyCollection<TableIdentity> SelectedTables { get; }
	}
}
