/*
 * Collects output parameters per stored procedure name, plus an optional Compatibility, and Build
 * passes both to TeradataAdapterSchemaInfo, which snapshots them into its own immutable lists.
 */
using Teradata.Client.Provider;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
    internal sealed class TeradataAdapterSchemaInfoBuilder
    {
        public Dictionary<string, IReadOnlyList<TdParameter>> OutParameters { get; private set; }

        public Compatibility Compatibility { get; set; }

        public TeradataAdapterSchemaInfoBuilder()
        {
            OutParameters = new Dictionary<string, IReadOnlyList<TdParameter>>();
        }

        public TeradataAdapterSchemaInfo Build() => new TeradataAdapterSchemaInfo(Compatibility, OutParameters);
    }
}
