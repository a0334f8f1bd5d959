namespace Elteno.Dxp.Data.Hierarchies.Navigation
{
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents the PreviousPeriod navigation method.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PreviousPeriodMethod : NavigationMethodBase, IPublicMethod, IInsertExpression
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PreviousPeriodMethod"/> class.
		/// </summary>
		public PreviousPeriodMethod()
			: base("PreviousPeriod")
		{
		}

		/// <summary>
		/// Gets a localized description of the method that is intended for presentations in user interfaces.
		/// </summary>
		public string Description => Resources.PreviousPeriod_Description;

		/// <inheritdoc></inheritdoc>
		public string Section => Sections.OVERFunctions;

		/// <summary>
		/// Gets the localized display name for this method that is intended for presentations in user interfaces.
		/// </summary>
		public string DisplayName => Resources.PreviousPeriod_DisplayName;

		/// <summary>
		/// Gets a string that represents the expression for Elteno.
		/// </summary>
		public string ExpressionString => " OVER (PreviousPeriod([Axis.]))";

		/// <summary>
		/// Gets the insertion point.
		/// </summary>
		public int InsertionPoint => -3;

		/// <summary>
		/// Returns the same ordered node-tuple type as Previous; a previous period depends on the
		/// axis order just as much.
		/// </summary>
		internal override CalculationType GetReturnType(IList<CalculationType> arguments)
		{
			// Passing isOrdered false would accept an unordered axis, where no earlier period can
			// be defined.
			return GetReturnTypeNodeTuple(arguments, allowOptionalArgument: true);
		}
	}
}
