/*
 * Supplies an IDataFormatter per category key, with a count and emptiness checks for the whole set
 * and per category.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    internal interface IIndexedFormatter
    {
        bool IsEmpty { get; }
        int Count { get; }
        bool IsEmptyCategory(CategoryKey key);
        IDataFormatter GetFormatter(CategoryKey key);
    }
}
