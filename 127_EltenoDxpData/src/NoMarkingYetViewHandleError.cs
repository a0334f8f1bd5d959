/*
 * A distinct no-result-yet error type that adds nothing to its base.
 */
namespace Elteno.Dxp.Data
{
    internal class NoMarkingYetViewHandleError : NoResultYetViewHandleError
    {
        public NoMarkingYetViewHandleError()
        {
        }
    }
}
