/*
 * Root filter contract with two read-only flags: Modified and IncludeInBookmarkWhenNotModified.
 */
namespace Elteno.Dxp.Application.Filters
{
    internal interface IFilterBase
    {
        bool IncludeInBookmarkWhenNotModified { get; }

        bool Modified { get; }
    }
}
