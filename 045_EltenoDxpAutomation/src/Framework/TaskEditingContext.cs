using System;

using Elteno.Dxp.Application;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// Encloses the context in which a specification being edited exists, such as the application instance.
	/// </summary>
	[ApiVersion("1.0")]
	public class TaskEditingContext
	{
		/// <summary>
		/// Counts NotifyChange calls since the last clear. Callers only see whether it is zero.
		/// </summary>
		private int changeCount;
		private readonly AnalysisApplication application;
		private bool showGuids = false;

		private TaskEditingContext(AnalysisApplication application)
		{
			Robustness.ValidateArgumentNotNull("application", application);
			this.application = application;
		}

		/// <summary>
		/// The application being edited.
		/// </summary>
		[ApiVersion("1.0")]
		public AnalysisApplication Application
		{
			[ApiVersion("1.0")] get { return application; }
		}

		/// <summary>
		/// The task control may choose to expose the underlying guids to the user for debugging, etc.
		/// </summary>
		[ApiVersion("1.0")]
		[Obsolete("Use property ShowGuidFields instead.")]
		public bool ShowGUIDs
		{
			[ApiVersion("1.0")] get { return showGuids; }
			[ApiVersion("1.0")] set { showGuids = value; }
		}

		/// <summary>
		/// The task control may choose to expose the underlying guids to the user for debugging, etc.
		/// </summary>
		[ApiVersion("3.1")]
		public bool ShowGuidFields
		{
			// Shares storage with the obsolete ShowGUIDs, so both always read the same value.
			[ApiVersion("3.1")] get => ShowGUIDs;
			[ApiVersion("3.1")] set => ShowGUIDs = value;
		}

		internal event EventHandler HasChangedChanged;

		/// <summary>
		/// Returns true if the task being edited has been modified.
		/// </summary>
		[ApiVersion("1.0")]
		public bool HasChanged
		{
			[ApiVersion("1.0")]
			get
			{
				return changeCount > 0;
			}
		}

		/// <summary>
		/// Notifies Elteno that something changed. 
		/// After this call, HasChanged is true.
		/// </summary>
		[ApiVersion("1.0")]
		public void NotifyChange()
		{
			SetChangeCount(changeCount + 1);
		}

		internal static TaskEditingContext CreateContext(AnalysisApplication application)
		{
			return new TaskEditingContext(application);
		}

		internal void ClearChangeFlag()
		{
			SetChangeCount(0);
		}

		/// <summary>
		/// The event fires only when HasChanged flips. That is the first notify after a clear, or a
		/// clear after changes. Repeated notifies, or clearing when already clear, fire nothing.
		/// </summary>
		private void SetChangeCount(int newValue)
		{
			bool hasChanged = HasChanged;
			changeCount = newValue;

			if (hasChanged != HasChanged)
			{
				HasChangedChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
