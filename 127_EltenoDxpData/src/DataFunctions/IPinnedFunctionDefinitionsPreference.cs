using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataFunctions
{
    internal interface IPinnedFunctionDefinitionsPreference
    {
        /// <summary>
        /// Entries come from the stored preference, so they may be stale unless Synchronize runs
        /// first.
        /// </summary>
        IEnumerable<PinnedFunctionDefinitionsPreference.Entry> GetEntries();

        /// <summary>
        /// Resets the preference state, removing file and any internal references.
        /// </summary>
        void Reset();

        /// <summary>
        /// Replaces the stored set with the given pinned functions.
        /// </summary>
        void Save(IEnumerable<PinnedFunctionDefinition> pinnedFunctions);

        /// <summary>
        /// Synchronizes the in-memory version of the preference with any out-of-band modifications, such as directly
        /// editing the file on disk or updates from a different process.
        /// </summary>
        void Synchronize();
    }
}
