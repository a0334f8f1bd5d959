/*
 * Base for output actions tied to one data function. The constructor passes the fixed values 100
 * and false to the base, along with the session and method registry services from the data
 * manager's context. It also keeps the output and progress names that
 * DataFunctionSpecificOutputConfiguration shows.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal abstract class DataFunctionSpecificOutputAction : AddDataOutputAction
	{
		protected DataFunctionSpecificOutputAction(AddDataOutputType type, DataManager dataManager, string outputName, string progressName)
			: base(100, type, dataManager.Context.GetService<CxxSession>(), dataManager.Context.GetService<GlobalMethodRegistry>(), false)
		{
			OutputName = outputName;
			ProgressName = progressName;
		}

		public string OutputName { get; }

		public string ProgressName { get; }
	}
}
