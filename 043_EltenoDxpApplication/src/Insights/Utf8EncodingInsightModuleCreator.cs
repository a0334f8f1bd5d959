/*
 * Factory that gives each data table its own Utf8EncodingInsightModule, whose constructor decides
 * whether it is enabled.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// Creates <see cref="Utf8EncodingInsightModule"/>.
    /// </summary>
    internal class Utf8EncodingInsightModuleCreator : SingleTableInsightModuleCreator
    {
        internal override SingleTableInsightModule Create(DataTable model)
        {
            return new Utf8EncodingInsightModule(model);
        }
    }
}
