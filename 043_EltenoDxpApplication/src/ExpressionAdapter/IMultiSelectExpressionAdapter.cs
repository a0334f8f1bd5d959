/*
 * Adds an indeterminate flag and a text part per index to the expression adapter.
 */
namespace Elteno.Dxp.Application.ExpressionAdapter
{
	internal interface IMultiSelectExpressionAdapter : IExpressionAdapter
	{

		bool IsIndeterminate
		{
			get;
		}

		string GetExpressionPart(int index);
	}
}
