/*
 * A view handle error carrying the no-result-yet resource text and an empty second argument.
 */
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data
{
    internal class NoResultYetViewHandleError : InternalViewHandleError
    {
        public NoResultYetViewHandleError() : base(Resources.DataViewErrorNoResultYet, string.Empty)
        {
        }
    }
}
