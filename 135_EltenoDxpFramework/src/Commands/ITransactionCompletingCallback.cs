/*
 * Lets an object hear that a transaction is about to complete or is being rolled back.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssembly]
    internal interface ITransactionCompletingCallback
    {
        void OnTransactionCompleting();

        void OnTransactionRollbacking();
    }
}
