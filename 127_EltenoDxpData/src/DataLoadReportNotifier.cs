using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// Creating the notifier gives the data manager a new, empty load report to collect into.
	/// </summary>
	internal class DataLoadReportNotifier {
		private DataManager dataManager;

		internal DataLoadReportNotifier(DataManager dataManager) {
			this.dataManager = dataManager;
			dataManager.LoadReport = new DataLoadReport();
		}
		
		/// <summary>
		/// This method can be called to post the report of columns
		/// being added, removed or changed as a notification in the user interface.
		/// </summary>
		public void Report() {
			// Posts at most once: the data manager reference is cleared afterwards, so later calls
			// do nothing.
			if (this.dataManager != null) {
				var notificationService = this.dataManager.Context.GetService<NotificationService>();
				if (notificationService != null) {
					dataManager.LoadReport.ReportToNotificationService(notificationService);
				}
				this.dataManager = null;
			}
		}
	}
}
