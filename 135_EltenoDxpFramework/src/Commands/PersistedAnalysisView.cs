using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// A container object to hold serialization state between AnalysisViewAssociation and the PersistenceManager.
    /// Instances of this class are replaced by the corresponding dumped AnalysisView at the time of dumping.
    /// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal class PersistedAnalysisView
    {
        private readonly int documentViewid;

        public PersistedAnalysisView(int documentViewid)
        {
            this.documentViewid = documentViewid;
        }

        public int DocumentViewid => documentViewid;
    }
}
