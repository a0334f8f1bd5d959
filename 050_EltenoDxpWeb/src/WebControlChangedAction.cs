/*
 * Change kinds numbered explicitly from 1 to 3, so the default value 0 matches no member.
 */
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Web
{
   [DoNotUseOutsideAssembly]
    internal enum WebControlChangedAction
    {
        Script = 1,
        Content = 2,
        Remove = 3
    }
}
