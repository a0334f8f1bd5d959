/*
 * Visitor over the column implementation kinds, with one Visit overload per kind that returns
 * TOutput. Adding a kind means adding an overload here, which every visitor must then implement.
 */
namespace Elteno.Dxp.Data.Columns
{
	internal interface IDataColumnImplVisitor<TOutput>
	{
		TOutput Visit(SourceColumnImpl column);
		TOutput Visit(TagsColumnImpl column);
		TOutput Visit(CalculatedColumnImpl column);
		TOutput Visit(CalculationColumnImpl column);
		TOutput Visit(HierarchyColumnImpl column);
		TOutput Visit(SourceHierarchyImpl column);
		TOutput Visit(SourcePartialHierarchyImpl column);
	}
}
