/*
 * Portfolio enumerations with explicit values, so each member's number stays fixed even if members
 * are reordered.
 */
namespace Elteno.Dxp.Application.Portfolio.Model
{
    /// <summary>
    /// Starts at 1, like ElementListMode, so a zero default matches no member.
    /// </summary>
    enum PortfolioAnnotationType
    {
        String = 1,
        Int = 2,
        Real = 3,
        Url = 4,
    }

    enum PortfolioAccessMode
    {
        ReadWrite = 0,
        ReadWithWriteAvailable = 1,
        ReadWithWriteUnavailable = 2,
    }

    enum ElementListMode
    {
        AllDescendantElements = 1,
        ElementsInSelectionOnly = 2
    }

    enum TraversalMode
    {
        PreOrder = 0,
        PostOrder = 1,
    }

    enum PortfolioNodeType
    {
        Element = 0,
        List = 1,
        Root = 2,
    }
}
