/*
 * Bundles the services that an add-data flow and its steps need into one object with get-only
 * properties. These include notifications, prompts, licensing, preferences and the recent-items
 * list. The object is passed to AddDataFlow.Start and to AddDataStep.EnumerateModels.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class AddDataFlowContext
	{
		public AddDataFlowContext(NotificationService notificationService, PromptService promptService, IPromptUserService promptUserService, CxxSession cxxSession, GlobalMethodRegistry globalMethodRegistry, AddDataController controller, LicenseManager licenseManager, PreferenceManager preferenceManager, MRUListService mruListService)
		{
			NotificationService = notificationService;
			PromptService = promptService;
			PromptUserService = promptUserService;
			CxxSession = cxxSession;
			GlobalMethodRegistry = globalMethodRegistry;
			AddDataController = controller;
			LicenseManager = licenseManager;
			PreferenceManager = preferenceManager;
			// AddDataFlow.OnCompleted skips adding recent-use entries when this is null.
			MRUListService = mruListService;
		}

		public NotificationService NotificationService { get; }
		public PromptService PromptService { get; }
		public IPromptUserService PromptUserService { get; }
		public CxxSession CxxSession { get; }
		public GlobalMethodRegistry GlobalMethodRegistry { get; }
		public AddDataController AddDataController { get; }
		public LicenseManager LicenseManager { get; }
		public PreferenceManager PreferenceManager { get; }
		public MRUListService MRUListService { get; }
	}
}
