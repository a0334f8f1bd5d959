using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ApplicationModel;


namespace Elteno.Dxp.Data.AsyncImport
{
	/// <summary>
	/// A view of the data loading from an output of a data function.
	/// </summary>
	internal class DataFunctionOutputLoadingView : BackgroundImportLoadingView
	{
		/// <summary>
		/// The DisplayName of <see cref="DataFunctionOutputLoadingView"/>.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public string DisplayName { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataFunctionOutputLoadingView" /> class.
		/// </summary>
		public DataFunctionOutputLoadingView(string displayName, MonitorableProgress progress, Action cancelDataLoading, PendingViewRequestsManager pendingViewRequestsManager, IPendingViewRequestsTrackerService trackerService, CxxSession session)
			: base(displayName, progress, cancelDataLoading, true, pendingViewRequestsManager, trackerService, session)
		{
			// The full text passed in, output name plus the data function name in parentheses when
			// made by DataFunctionLoader.
			DisplayName = displayName;
		}
	}
}
