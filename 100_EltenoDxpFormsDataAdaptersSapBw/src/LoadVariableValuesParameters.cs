/*
 * Pairs the variable whose values are to be loaded with the data-source link to load them through.
 * Both are set only by the constructor.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using Elteno.Dxp.Data.Adapters.SapBw;
	using Elteno.Dxp.Data.Access;

	internal class LoadVariableValuesParameters
	{
		internal LoadVariableValuesParameters(SapBwVariableMetadata variable, IDataSourceLinkExecutionContext dataSourceLink)
		{
			this.Variable = variable;
			this.DataSourceLink = dataSourceLink;
        }

		internal SapBwVariableMetadata Variable { get; private set; }

		internal IDataSourceLinkExecutionContext DataSourceLink { get; private set; }
	}
}
