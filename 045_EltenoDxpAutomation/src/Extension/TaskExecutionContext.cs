using System;

using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Automation.Framework;


namespace Elteno.Dxp.Automation.Extension
{
	/// <summary>
	/// Represents the context for an ongoing execution of tasks.
	/// </summary>
	[ApiVersion("1.0")]
	public abstract class TaskExecutionContext
	{
		private readonly TagReplacement tagReplacement;
		private readonly AnalysisApplication application;
		private readonly string taskId;
		private readonly string jobFilePath;
		private readonly Location executionLocation;

		/// <summary>
		/// Gets a preference for a certain service.
		/// </summary>
		/// <param name="preferenceName">The name of the preference.</param>
		/// <param name="defaultValue">A default value for the preference.</param>
		/// <returns>A string, or the provided default value.</returns>
		[ApiVersion("1.0")]
		public abstract string GetPreference(string preferenceName, string defaultValue);

		/// <summary>
		/// Creates a link to the analysis on the service. 
		/// </summary>
		/// <param name="application">The active AnalysisApplication.</param>
		/// <param name="path">The path to the analysis in the library.</param>
		/// <param name="name">The name of the analysis.</param>
		/// <returns>URI of the link created.</returns>
		[ApiVersion("1.0")]
		public abstract string CreateWebPlayerLibraryLink(AnalysisApplication application, string path, string name);

		/// <summary>
		/// Creates a link to the analysis in the library.
		/// </summary>
		/// <param name="application">The active AnalysisApplication.</param>
		/// <param name="path">The path to the analysis in the library.</param>
		/// <param name="name">The name of the analysis.</param>
		/// <returns>URI of the link created.</returns>
		[ApiVersion("1.0")]
		public abstract string CreateLibraryLink(AnalysisApplication application, string path, string name);

		/// <summary>
		/// Each context gets a fresh id as a 32-digit hex string without dashes, from the "N"
		/// format of Guid.
		/// </summary>
		internal TaskExecutionContext(AnalysisApplication application, Location executionLocation, string jobFilePath = null)
			: this(application, executionLocation, jobFilePath, Guid.NewGuid().ToString("N"))
		{ }

		internal TaskExecutionContext(AnalysisApplication application, Location executionLocation, string jobFilePath, string jobId)
		{
			this.application = application;
			this.executionLocation = executionLocation;
			this.jobFilePath = jobFilePath;
			this.taskId = jobId;

			// Built once per context, so every ExpandTags call on this context uses the same
			// frozen time and job id.
			tagReplacement = TagReplacement.CreateWithFrozenTime(jobId, this);
		}


		/// <summary>
		/// Gets the analysis application.
		/// </summary>
		public AnalysisApplication Application
		{
			[ApiVersion("1.0")]
			get { return this.application; }
		}

		/// <summary>
		/// Gets the id of this execution of tasks.
		/// </summary>
		public string Id
		{
			[ApiVersion("7.6.0")]
			get { return taskId; }
		}


		/// <summary>
		/// Gets the file path to the job script if the job was started from the command
		/// line or null if the job was not started from the command line.
		/// </summary>
		public string JobFilePath
		{
			[ApiVersion("10.1.0")]
			get { return jobFilePath; }
		}

		/// <summary>
		/// Gets the location where the task is being executed, i.e. if the task is being run
		/// in a command line program or running in Elteno Automation Services
		/// </summary>
		public Location ExecutionLocation
		{
			[ApiVersion("10.1.0")]
			get { return executionLocation; }
		}

		/// <summary>
		/// Gets a string where tags has been expanded. See help for tags.
		/// </summary>
		/// <param name="containingTags">A string possibly containing tags.</param>
		/// <returns>String with expanded versions of string.</returns>
		[ApiVersion("1.0")]
		public string ExpandTags(string containingTags) {
			// Tags are expanded against this context's own application, not against any
			// application passed to other members.
			return this.tagReplacement.ExpandTags(this.Application, containingTags);
		}

		/// <summary>
		/// Gets server URI.
		/// </summary>
		/// <returns>Server URI.</returns>
		[ApiVersion("1.0")]
		[Obsolete("Use ConnectivityService.ServerPublicUri instead.")]
		public Uri GetAnalyticsServerUri()
		{
			// Returns null when the service is missing or offline, so callers must handle a null
			// URI.
			var connectivityService = this.Application.GetService<ConnectivityService>();
#pragma warning disable 618
			Uri analyticsServerUri = null;
			if (connectivityService != null && connectivityService.IsOnline)
			{
				analyticsServerUri = connectivityService.ServerPublicUri;
			}
#pragma warning restore 618
			return analyticsServerUri;
		}

		/// <summary>
		/// Deletes a file with the given path and name in the library, if the path and the file
		/// exist.
		/// </summary>
		/// <param name="application">The current AnalysisApplication.</param>
		/// <param name="path">Path of the file.</param>
		/// <param name="name">Name of the file.</param>
		[ApiVersion("1.0")]
		public virtual void DeleteLibraryFile(AnalysisApplication application, string path, string name)
		{
			// GetService is not checked for null here, so a missing LibraryManager fails on the
			// next line.
			LibraryManager libraryManager = application.GetService<LibraryManager>();
			LibraryItem itemToDelete;
			// The item key is path + "/" + name. Only Analysis items are looked up, and nothing
			// happens when no item matches.
			if (libraryManager.TryGetItem(path + "/" + name, LibraryItemType.Analysis, out itemToDelete, LibraryItemRetrievalOption.IncludePath))
			{
				libraryManager.Delete(itemToDelete);
			}
		}

		/// <summary>
		/// Converts a library path into a library id. Takes a full path+name. See help for library path.
		/// </summary>
		/// <param name="application">The current AnalysisApplication.</param>
		/// <param name="path">Path to library item.</param>
		/// <returns>Library Id of the file, null if it does not exist.</returns>
		[ApiVersion("1.0")]
		public virtual string LibraryPathToId(AnalysisApplication application, string path)
		{
			LibraryItem itemFromPath;
			// Returns null rather than throwing when no Analysis item exists at the path.
			if (application.GetService<LibraryManager>().TryGetItem(path, LibraryItemType.Analysis, out itemFromPath, LibraryItemRetrievalOption.IncludePath, LibraryItemRetrievalOption.IncludeProperties))
			{
				return itemFromPath.Id.ToString();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Validate a library path is allowed to be used for load/load library analysis or a linked library analysis.
		/// </summary>
		/// <param name="pathToValidate">File path of library file path</param>
		[ApiVersion("7.7.0")]
		public static void ValidateLoadAndSavePath(string pathToValidate)
		{
			// When no security settings are loaded, every path passes because the null-conditional
			// skips validation. Otherwise ValidatePath decides, and it may throw.
			AutomationFrameworkSettingsGroup.Instance.SecuritySettings?.ValidatePath(pathToValidate);
		}

		/// <summary>
		/// Validate a actual file path is allowed to delete for file save analysis or a file save data.
		/// </summary>
		/// <param name="filePathToValidate">File path of actual file path</param>
		[ApiVersion("7.7.0")]
		public static void ValidateDeleteFileInPath(string filePathToValidate)
		{
			// As with load and save paths, a missing SecuritySettings means no delete check is
			// done.
			AutomationFrameworkSettingsGroup.Instance.SecuritySettings?.ValidateDeletePath(filePathToValidate);
		}

		/// <summary>
		/// Enum to decide where the task is being executed
		/// </summary>
		[ApiVersion("10.1.0")]
		public enum Location
		{
			/// <summary>
			/// Running on server
			/// </summary>
			[ApiVersion("10.1.0")] Server,
			/// <summary>
			/// Running on client
			/// </summary>
			[ApiVersion("10.1.0")] Local
		}
	}
}
