using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// Abstract class for module creators that take a collection DataTable objects as a model.
    /// </summary>
    internal abstract class AllTablesInsightModuleCreator : InsightModuleCreator
	{
		/// <summary>
		/// Builds a module that watches the given table collection.
		/// </summary>
		internal abstract AllTablesInsightModule Create(DataTableCollection model);
	}
}
