/*
 * Add-in that tells the framework which editor control to show for each automation task model.
 * RegisterViews first validates the registrar and lets the base add-in register its own views. It
 * then pairs each task model type with its control, passing BaseTasksControl as the first argument
 * every time. A debug log line is written before each registration, so a failing step can be
 * located in the log.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// The add-in for all task views.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[EltenoInternal]
	internal sealed class ViewAddIn : AddIn
	{
		/// <summary>
		/// One logger shared by all instances of the add-in.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(ViewAddIn));

		/// <summary>
		/// Registers all views used when editing tasks.
		/// </summary>
		/// <param name="registrar">Contains methods to register view types for corresponding model types.</param>
		protected override void RegisterViews(AddIn.ViewRegistrar registrar)
		{
			// The registrar is checked before anything is logged or registered.
			Robustness.ValidateArgumentNotNull("registrar", registrar);
			Log.Debug("Register base views.");
			// Base registrations run before the task views added below.
			base.RegisterViews(registrar);

			Log.Debug("Register view ApplyBookmarkControl");
			// Each call passes BaseTasksControl, then the model type, then the control type. For
			// example, UpdateTextAreaContentsControl's constructor takes an UpdateTextAreaContents
			// model.
			registrar.Register(typeof (BaseTasksControl), typeof (ApplyBookmark), typeof (ApplyBookmarkControl));

			Log.Debug("Register view UpdateTextAreaContentsControl");
			registrar.Register(typeof(BaseTasksControl), typeof(UpdateTextAreaContents), typeof(UpdateTextAreaContentsControl));

			Log.Debug("Register view ExportLibraryControl");
			registrar.Register(typeof(BaseTasksControl), typeof(ExportLibraryTask), typeof(ExportLibraryControl));

			Log.Debug("Register view ImportLibraryControl");
			registrar.Register(typeof(BaseTasksControl), typeof(ImportLibraryTask), typeof(ImportLibraryControl));

			Log.Debug("Register view LibraryDataSourcesTransformControl");
			registrar.Register(typeof(BaseTasksControl), typeof(LibraryDataSourcesTransformTask), typeof(LibraryDataSourcesTransformControl));

			Log.Debug("Register view OpenAnalysisFromLibraryControl");
			registrar.Register(typeof(BaseTasksControl), typeof(OpenAnalysisFromLibrary), typeof(OpenAnalysisFromLibraryControl));

			Log.Debug("Register view ExportImageControl");
			registrar.Register(typeof(BaseTasksControl), typeof (ExportImage), typeof (ExportImageControl));

			Log.Debug("Register view ExportPdfControl");
			registrar.Register(typeof(BaseTasksControl), typeof(ExportPdf), typeof(ExportPdfControl));

			Log.Debug("Register view ExportReportToPdfControl");
			registrar.Register(typeof(BaseTasksControl), typeof(ExportReportToPdf), typeof(ExportReportToPdfControl));

			Log.Debug("Register view ExportDataToLibraryControl");
			registrar.Register(typeof(BaseTasksControl), typeof(ExportDataToLibrary), typeof(ExportDataToLibraryControl));

			Log.Debug("Register view ExportDataToFileControl");
			registrar.Register(typeof(BaseTasksControl), typeof(ExportDataToFile), typeof(ExportDataToFileControl));

			Log.Debug("Register view SaveAnalysisToLibraryControl");
			registrar.Register(typeof(BaseTasksControl), typeof(SaveAnalysisToLibrary), typeof(SaveAnalysisToLibraryControl));

			Log.Debug("Register view ReplaceDataTableWithInformationLinkControl");
			registrar.Register(typeof(BaseTasksControl), typeof(ReplaceDataTable), typeof(ReplaceDataTableControl));

			Log.Debug("Register view SendEmailControl");
			registrar.Register(typeof(BaseTasksControl), typeof(SendEmail), typeof(SendEmailControl));

			Log.Debug("Register view SetInformationModelCredentialsControl");
			registrar.Register(typeof(BaseTasksControl), typeof(SetInformationModelCredentials), typeof(SetInformationModelCredentialsControl));

			Log.Debug("Register view SetDataAdapterCredentialsControl");
			registrar.Register(typeof(BaseTasksControl), typeof(SetDataAdapterCredentials), typeof(SetDataAdapterCredentialsControl));

			Log.Debug("Register view ExecuteDataFunctionControl.");
			// A task model type with no call here gets no view from this add-in.
			registrar.Register(typeof(BaseTasksControl), typeof(ExecuteDataFunction), typeof(ExecuteDataFunctionControl));
		}
	}
}
