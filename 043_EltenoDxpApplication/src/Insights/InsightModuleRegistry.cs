using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Insights
{
	/// <summary>
	/// The registry of insight modules.
	/// </summary>
	internal sealed class InsightModuleRegistry :
        ExtensionRegistry
	{
		/// <summary>
		/// The client that this instance belongs to
		/// </summary>
		private readonly ClientType clientType;
		/// <summary>
		/// The factories used to instantiate the insights.
		/// </summary>
		private readonly List<InsightModuleCreator> insightModules;

		/// <summary>
		/// Client client type behind the insight module registry
		/// </summary>
		public ClientType ClientType { get { return this.clientType; } }

		/// <summary>
		/// Creates an instance of <see cref="InsightModuleRegistry"/>.
		/// </summary>
        [DoNotUseOutsideAssembly]
		internal InsightModuleRegistry(ClientType clientType)
		{
			this.clientType = clientType;
			this.insightModules = new List<InsightModuleCreator>();
		}

		/// <summary>
		/// Gets a read-only list of the registered <see cref="InsightModule{T}"/> factories.
		/// </summary>
		internal IList<InsightModuleCreator> InsightModuleCreators
		{
			get
			{
				// Callers get a wrapper over the live list, so later registrations show through
				// it, but callers cannot change the list.
				return this.insightModules.AsReadOnly();
			}
		}

		/// <summary>
		/// Registers a new <see cref="InsightModule{T}"/> factory.
		/// </summary>
		/// <param name="insightModule">The factory to register.</param>
		internal void Register(InsightModuleCreator insightModule)
		{
			// Creators that do not list this registry's client are silently dropped, so lookups
			// never see them.
			if (insightModule.SupportedClients.Contains(clientType))
			{
				// The same creator is added twice if it is registered twice; no duplicate check is
				// made.
				insightModules.Add(insightModule);
			}
		}
	}
}
