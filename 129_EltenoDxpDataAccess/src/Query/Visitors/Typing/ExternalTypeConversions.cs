namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	/// <summary>
	/// Encapsulation of available conversions between external types. Specific implementations of this must be able to determine whether a specific conversion between two database types is
	/// available, as well as determine which type to use if both a constant value and the type of another argument is known.
	/// </summary>
	[Internal.DataAccessApi]
	public abstract class ExternalTypeConversions
	{
		/// <summary>
		/// Determines whether 'left' is the same as or a subtype of 'right.' Assumes that left and right are builtin, i.e don't have the 'wrapper' property.
		/// </summary>
		public abstract bool IsSubtype(ExternalTypeInfo left, ExternalTypeInfo right);

		/// <summary>
		/// Chooses a constant type and external dta type prefix for a constant with a particular value type. Note that the value type needs to propagate and cut down on the set of
		/// options, as long as wantedType allows a specialization.
		/// </summary>
		public abstract bool ChooseConstantType(DataValueType dataValueType, ExternalTypeInfo wantedType, out ExternalTypeInfo chosenType, out string systemSpecificDataType);

		/// <summary>
		/// Tries to convert 'type' to 'wantedType'. Converts from special type to special type if appropriate. Might introduce e.g type casts around.
		/// </summary>
		public abstract bool TryConvert(ExternalTypeInfo type, ExternalTypeInfo wantedType, out ExternalTypeInfo chosenType, out string systemSpecificDataType);
	}
}
