/*
 * Visitor with one overload for each argument type: variable count, data value and any.
 */
namespace Elteno.Dxp.Data.Access.Adapters {
	/// <summary>
	/// Pattern match-like construct.
	/// </summary>
	internal interface IArgumentTypeVisitor {
		void Visit(VariableCountArgumentType argumentType);
		void Visit(DataValueArgumentType argumentType);
		void Visit(AnyArgumentType argumentType);
	}
}
