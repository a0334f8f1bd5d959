/*
 * A unit of work run with an untyped argument array, whose slots only the implementation
 * interprets.
 */
namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal interface ISubProcess
    {
        void Execute(object[] parameters);
    }
}
