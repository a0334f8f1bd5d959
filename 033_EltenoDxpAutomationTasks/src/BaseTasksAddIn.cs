/*
 * Registers the Automation Services task implementations and their preference types with the host.
 * RegisterTasks logs and registers each task through the add-in's TaskRegistrar, then hands off to
 * a framework-specific step that adds ExportPdf. RegisterTasksForTesting fills a TaskRegistry with
 * a smaller set in the same way, without logging. Both paths end in a
 * RegisterFrameworkSpecificTasks overload, so ExportPdf is registered by both.
 */
using log4net;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks
{
	/// <summary>
	/// AddIn that contains all tasks in Automation Services.
	/// </summary>
	[EltenoInternal, DoNotUseOutsideAssembly]
	internal sealed class BaseTasksAddIn : RegisterTasksAddIn
	{
		/// <summary>
		/// Shared by every member, including the static registration helpers, so all registration
		/// messages appear under this class's logger.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(BaseTasksAddIn));
		public override void RegisterTasks(TaskRegistrar registrar)
		{
			// Rejects a null registrar before any task is created, so nothing is partly
			// registered.
			Robustness.ValidateArgumentNotNull("registrar", registrar);

			Log.Debug("Register ApplyBookmark");
			registrar.Register(new ApplyBookmark());

			Log.Debug("Register ExportImage");
			registrar.Register(new ExportImage());

			Log.Debug("Register ExportReportToPdf");
			registrar.Register(new ExportReportToPdf());

			Log.Debug("Register ExportDataToLibrary");
			registrar.Register(new ExportDataToLibrary());

			Log.Debug("Register ExportDataToFile");
			registrar.Register(new ExportDataToFile());

			Log.Debug("Register ExportLibraryTask");
			registrar.Register(new ExportLibraryTask());

			Log.Debug("Register ImportLibraryTask");
			registrar.Register(new ImportLibraryTask());

			Log.Debug("Register LibraryDataSourcesTransformTask");
			registrar.Register(new LibraryDataSourcesTransformTask());

			Log.Debug("Register OpenAnalysisFromLibrary");
			registrar.Register(new OpenAnalysisFromLibrary());

			Log.Debug("Register ReplaceDataTableWithInformationLink");
			registrar.Register(new ReplaceDataTable());

			Log.Debug("Register SaveAnalysisToLibrary");
			registrar.Register(new SaveAnalysisToLibrary());

			Log.Debug("Register SendEmail");
			registrar.Register(new SendEmail());

			Log.Debug("Register UpdateTextAreaContents");
			registrar.Register(new UpdateTextAreaContents());

			Log.Debug("Register SetInformationModelCredentials");
			registrar.Register(new SetInformationModelCredentials());

			Log.Debug("Register SetDataAdapterCredentials");
			registrar.Register(new SetDataAdapterCredentials());

			Log.Debug("Register ExecuteDataFunction");
			registrar.Register(new ExecuteDataFunction());

			// Runs last, after the sixteen tasks above; ExportPdf is kept in its own step and is
			// also the one task named in TaskBase.RemovedTasksLinux.
			RegisterFrameworkSpecificTasks(registrar);
		}

		/// <summary>
		/// Fills a TaskRegistry directly with ten of the tasks above plus ExportPdf; the library
		/// import, export and transform tasks, the credential tasks and ExecuteDataFunction are not
		/// included.
		/// </summary>
		public static void RegisterTasksForTesting(TaskRegistry registry)
		{
			Robustness.ValidateArgumentNotNull("registry", registry);

			registry.Register(new ApplyBookmark());
			registry.Register(new ExportImage());
			registry.Register(new ExportReportToPdf());
			registry.Register(new ExportDataToLibrary());
			registry.Register(new ExportDataToFile());
			registry.Register(new OpenAnalysisFromLibrary());
			registry.Register(new ReplaceDataTable());
			registry.Register(new SaveAnalysisToLibrary());
			registry.Register(new SendEmail());
			registry.Register(new UpdateTextAreaContents());

			RegisterFrameworkSpecificTasks(registry);
		}

		protected override void RegisterPreferences(Dxp.Application.Extension.AddIn.PreferenceRegistrar registrar)
		{
			// Base registrations run before the two preference types are added.
			base.RegisterPreferences(registrar);

			Log.Debug("Register Preferences SendEmailControlPrefrences");
			registrar.Register<SendEmailControlPrefrences>();

			Log.Debug("Register Preferences TaskViewsPreferences");
			registrar.Register<TaskViewsPreferences>();
		}

		/// <summary>
		/// The overloads, one for each registrar type, let both registration paths share one
		/// framework-specific list; a task added here has to be added to both overloads.
		/// </summary>
		private static void RegisterFrameworkSpecificTasks(TaskRegistrar registrar)
		{
			Log.Debug("Register ExportPdf");
			registrar.Register(new ExportPdf());
		}

		private static void RegisterFrameworkSpecificTasks(TaskRegistry registry)
		{
			registry.Register(new ExportPdf());
		}
	}
}
