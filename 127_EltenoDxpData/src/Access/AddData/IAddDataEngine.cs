using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Data.Access.AddData
{
	/// <summary>
	/// Engine behind the add-data flow that exposes the services, data manager and flow context it
	/// runs with.
	/// </summary>
	internal interface IAddDataEngine
	{
		IServiceProvider ServiceProvider { get; }

		DataManager DataManager { get; }

		AddDataFlowContext Context { get; }

		/// <summary>
		/// Called by the AddDataEngine when all of the affected tables have been added to the data manager
		/// </summary>
		/// <param name="affectedTables">The tables that were affected by the addition being made</param>
		/// <param name="dataDestination">The destination for the added data</param>
		void Finish(List<AddDataOutputExecutionResult> affectedTables, DataDestination dataDestination);

		/// <summary>
		/// targetCreator builds the target from a boolean flag. The returned action adds rows from
		/// the input to that target.
		/// </summary>
		AddDataOutputAction CreateAddRowsAction(Func<bool, AddDataTarget> targetCreator, AddDataInput input,
			DataManager dataManager, NotificationService notificationService);

		/// <summary>
		/// actionLogOrigin is optional and can be left null.
		/// </summary>
		void OpenLibraryEntry(LibraryEntry libraryEntry, string actionLogOrigin = null);
	}
}
