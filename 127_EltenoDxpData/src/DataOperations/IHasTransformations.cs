/*
 * Lets an object expose its data transformations and swap them; CanReplaceTransformations tells
 * whether replacement is allowed.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Transformations;

namespace Elteno.Dxp.Data.DataOperations
{
    internal interface IHasTransformations
    {
        bool CanReplaceTransformations();
        IList<DataTransformation> GetTransformations();
        void ReplaceTransformations(IEnumerable<DataTransformation> transformations);
    }
}
