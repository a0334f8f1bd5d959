/*
 * A public method that also carries an expression string and the point at which it is inserted.
 */
namespace Elteno.Dxp.Data.Computations
{
	internal interface IInsertExpression : IPublicMethod
	{
		string ExpressionString { get; }
		int InsertionPoint { get; }
	}
}
