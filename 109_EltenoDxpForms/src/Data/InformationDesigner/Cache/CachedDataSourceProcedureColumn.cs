/*
 * Caches one column of a procedure's result, keeping the name the column had when the entry was
 * created.
 */
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Parameter = Elteno.Dxp.Data.InformationModel.Parameter;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Representation of a DataSourceProcedureColumn in the cache.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CachedDataSourceProcedureColumn : CachedDataSourceIColumn
    {
        /// <summary>
        /// Unlike Name, which reads the current item, this keeps the construction-time name even
        /// after the item is reloaded or refreshed.
        /// </summary>
        private readonly string sourceName;

        public CachedDataSourceProcedureColumn(InformationModelCache cache, DataSourceProcedureColumn item) :
            base(cache, item, Elteno.Dxp.Forms.Properties.Resources.DataSourceProcedureColumnDisplayName)
        {
            sourceName = item.Name;
        }

        public string SourceName
        {
            get { return sourceName; }
        }
    }
}
