using Elteno.Dxp.Internal;

#nullable enable

namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// NamedObject defines an object with a name (<see cref="Name"/> property), a most basic concept in Data Connectivity.
	/// This class if the base class of other most complex objects such as a <see cref="DataTable"/>.
	/// </summary>
	[DataAccessApi]
	public interface INamedObject {
		/// <summary>
		/// Gets the value of the name for this <see cref="NamedObject"/>.
		/// </summary>
		string? Name { get; }
	}
}
