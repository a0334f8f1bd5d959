/*
 * Describes a menu action by its identifier and whether the client handles it.
 */
using Elteno.Dxp.Application;

namespace Elteno.Dxp.Web.Search
{
    internal interface IMenuItemAction
    {
        MenuItemIdentifier Identifier { get; }
        bool IsClientHandled { get; }
    }
}
