/*
 * Something holding a stream subscription, ended by calling UnSubscribe.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IStreamSubscriptionManager
    {
        void UnSubscribe();
    }
}
