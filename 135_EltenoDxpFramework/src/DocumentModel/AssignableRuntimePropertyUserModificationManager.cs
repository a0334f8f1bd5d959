/*
 * Holds one mutable generation number, starting at 0, that records the latest generation a user
 * change affected. Callers read and overwrite it without checks.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal class AssignableRuntimePropertyUserModificationManager
    {
        private int mostRecentGenerationAffectedByUser;

        public AssignableRuntimePropertyUserModificationManager()
        {
            mostRecentGenerationAffectedByUser = 0;
        }

        public int MostRecentGenerationAffectedByUser { get => mostRecentGenerationAffectedByUser; set => mostRecentGenerationAffectedByUser = value; }
    }
}
