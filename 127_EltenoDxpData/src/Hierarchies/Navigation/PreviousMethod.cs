namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents the Previous navigation method.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PreviousMethod : NavigationMethodBase, IInsertExpression, IPublicMethod
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PreviousMethod"/> class.
		/// </summary>
		public PreviousMethod()
			: base("Previous")
		{
		}

		/// <summary>
		/// Gets a localized description of the method that is intended for presentations in user interfaces.
		/// </summary>
		public string Description => Resources.PreviousMethod_Description;

		/// <inheritdoc></inheritdoc>
		public string Section => Sections.OVERFunctions;

		/// <summary>
		/// Gets the localized display name for this method that is intended for presentations in user interfaces.
		/// </summary>
		public string DisplayName => Resources.PreviousMethod_DisplayName;

		/// <summary>
		/// Gets a string that represents the expression for Elteno.
		/// </summary>
		public string ExpressionString => " OVER (Previous([Axis.]))";

		/// <summary>
		/// Gets the insertion point.
		/// </summary>
		public int InsertionPoint => -3;

		/// <summary>
		/// The return type is a node tuple built with isOrdered true, since stepping to the
		/// previous node only has meaning along an ordered axis.
		/// </summary>
		internal override CalculationType GetReturnType(IList<CalculationType> arguments)
		{
			// Shares the ordered node-tuple return type with the other navigation methods so that
			// Previous can be used anywhere they can.
			return GetReturnTypeNodeTuple(arguments, allowOptionalArgument: true);
		}
	}
}
