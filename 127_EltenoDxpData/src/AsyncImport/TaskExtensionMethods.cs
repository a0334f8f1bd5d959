namespace Elteno.Dxp.Data.AsyncImport
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Internal.Utilities;

	internal static class TaskExtensionMethods
	{
		public static Task<T> ContinueWithProgress<T>(this Task taskToContinue, Func<Task, T> continuation, Progress progress,
			ApplicationThreadSettings applicationThreadSettings)
		{
			// The continuation runs on a pool thread, so the progress and thread settings are set
			// again there.
			return taskToContinue.ContinueWith(
				r => SetCurrentProgressAndApplicationThreadSettings(progress, applicationThreadSettings, () => continuation(r)),
				TaskContinuationOptions.LongRunning);
		}

		public static Task<T> ContinueWithProgress<T>(this Task<T> taskToContinue, Func<Task<T>, T> continuation, Progress progress,
			ApplicationThreadSettings applicationThreadSettings)
		{
			return taskToContinue.ContinueWith(
				r => SetCurrentProgressAndApplicationThreadSettings(progress, applicationThreadSettings, () => continuation(r)),
				TaskContinuationOptions.LongRunning);
		}

		internal static void SetCurrentProgressAndApplicationThreadSettings(Progress progress, ApplicationThreadSettings applicationThreadSettings, Action action)
		{
			Robustness.ValidateArgumentNotNull(nameof(progress), progress);
			Robustness.ValidateArgumentNotNull(nameof(applicationThreadSettings), applicationThreadSettings);
			Robustness.ValidateArgumentNotNull(nameof(action), action);

			// The using block restores the previous progress even when the action throws.
			using (new SetAndRestoreProgress(progress))
			{
				applicationThreadSettings.ImpersonateWithNoCheck(action);
			}
		}

		internal static T SetCurrentProgressAndApplicationThreadSettings<T>(Progress progress, ApplicationThreadSettings applicationThreadSettings, Func<T> action)
		{
			Robustness.ValidateArgumentNotNull(nameof(progress), progress);
			Robustness.ValidateArgumentNotNull(nameof(applicationThreadSettings), applicationThreadSettings);
			Robustness.ValidateArgumentNotNull(nameof(action), action);

			using (new SetAndRestoreProgress(progress))
			{
				return applicationThreadSettings.ImpersonateWithNoCheck(action);
			}
		}


		/// <summary>
		/// For internal use only. This method is a temporary hack to solve the problem with showing progresses when
		/// creating data sources. The correct fix would be to redesign the code to use the ProgressHandler instead of
		/// gettings and setting the thread static Progress instance everywhere.
		/// </summary>
		/// <param name="progress">
		/// The progress to set the current progress to.
		/// </param>
		internal static IDisposable SetCurrentProgress(Progress progress)
		{
			// CurrentProgress is set on the calling thread, so this is limited to the application
			// thread.
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			return new SetAndRestoreProgress(progress);
		}

		/// <summary>
		/// Saves the current progress on creation and puts it back on Dispose; nested uses must be
		/// disposed in reverse order.
		/// </summary>
		private class SetAndRestoreProgress : IDisposable
		{
			private readonly Progress oldProgress;

			public SetAndRestoreProgress(Progress newProgress)
			{
				this.oldProgress = ProgressService.CurrentProgress;
				ProgressService.CurrentProgress = newProgress;
			}

			public void Dispose()
			{
				ProgressService.CurrentProgress = this.oldProgress;
			}
		}
	}
}
