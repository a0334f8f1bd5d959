/*
 * Cloning through a CloneDict: Clone makes a copy for a target persistence state and two streaming
 * contexts, and UpdateReferences takes a CloneDict to adjust references.
 */
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IExplicitlyClonable
    {
        object Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext);

        void UpdateReferences(CloneDict dict);
    }
}
