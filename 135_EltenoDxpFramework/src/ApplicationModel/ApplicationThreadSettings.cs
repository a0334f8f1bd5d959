/*
 * Holds a principal, an analysis application used as service provider, and session overrides for
 * one client. Impersonate runs a delegate under the principal's impersonation with the application
 * and overrides placed in thread-static slots, then puts back the values that were there before.
 * Impersonate refuses to nest on a thread that already has settings applied, and
 * ImpersonateWithNoCheck allows it.
 */
using System;
using System.Globalization;
using System.Threading;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal class ApplicationThreadSettings
	{
		// Stores a value which is true while apply has been run on the current thread.
		[ThreadStatic]
		private static bool AreAppliedToCurrentThread;

		/// <summary>
		/// The application is read each time the settings are applied, so whatever value is set at
		/// that moment becomes AnalysisServices' provider. Until it is set, lookups return null.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal IAnalysisApplication AnalysisApplication
		{
			get
			{
			    return this.analysisApplication;
			}
			set
			{
			    this.analysisApplication = value;
			}
		}

		internal string UserName => this.principal.Identity.Name;

		internal string DisplayName => this.principal.EltenoIdentity.DisplayName;

		internal EltenoPrincipal ThreadPrincipal => this.principal;

		private readonly EltenoPrincipal principal;
		private IAnalysisApplication analysisApplication;
		private readonly SessionOverrides sessionOverrides;

		internal ApplicationThreadSettings(EltenoPrincipal principal)
		{
			Robustness.ValidateArgumentNotNull<EltenoPrincipal>("principal", principal);
			this.principal = principal;
			this.sessionOverrides = new SessionOverrides();
		}

		internal static ApplicationThreadSettings CreateFromCurrentThread()
		{
			return new ApplicationThreadSettings(EltenoPrincipal.CurrentNotNull);
		}

		/// <summary>
		/// Requires applied settings and sets the culture both on the thread and on the principal.
		/// </summary>
		internal void ChangeUiCulture(CultureInfo cultureInfo)
		{
			ValidateAreAppliedToCurrentThread();
			Thread.CurrentThread.CurrentUICulture = cultureInfo;
			this.principal.SetUiCulture(cultureInfo);
		}

		/// <summary>
		/// Passes when the thread has an ApplicationThread associated or is inside an apply, and
		/// throws only when neither holds.
		/// </summary>
		internal static void ValidateAreAppliedToCurrentThread()
		{
			if (ApplicationThread.ApplicationThreadOfCurrentThread == null)
			{
				if (!AreAppliedToCurrentThread)
				{
					throw ExceptionHelper.InvalidOperation("Application thread settings have not been applied.");
				}
			}
		}

		internal void Impersonate(Action action)
		{
			Robustness.ValidateArgumentNotNull("action", action);
			Impersonate(delegate {
				action();
				return true;
			});
		}

		internal T Impersonate<T>(Func<T> action)
		{
			// This flag is shared by all instances, so it also rejects settings applied by a
			// different instance on this thread.
			if (AreAppliedToCurrentThread)
			{
				throw ExceptionHelper.InvalidOperation("Thread settings have already been applied to the current thread.\n");
			}
			return ImpersonateWithNoCheck(action);
		}

		internal void ImpersonateWithNoCheck(Action action)
		{
			Robustness.ValidateArgumentNotNull("action", action);
			ImpersonateWithNoCheck(delegate {
				action();
				return true;
			});
		}

		internal T ImpersonateWithNoCheck<T>(Func<T> action)
		{
			Robustness.ValidateArgumentNotNull("action", action);
			// Impersonation is the outer step. The using block restores the thread-static values
			// before the principal's impersonation ends, even when the action throws.
			return this.principal.Impersonate(() => {
				using (ApplyToCurrentThread())
				{
					return action();
				}
			});
		}

		private IDisposable ApplyToCurrentThread()
		{
			// The previous provider, overrides and flag are captured before being overwritten so
			// that nested applies unwind correctly. For example, if outer settings A are applied
			// and ImpersonateWithNoCheck applies B, disposing B's context brings back A's provider
			// and overrides and leaves the flag true.
			IServiceProvider currentServiceProvider = AnalysisServices.CurrentServiceProvider;
			AnalysisServices.CurrentServiceProvider = this.analysisApplication;
			SessionOverrides currentOverrides = SessionOverrides.CurrentOverrides;
			SessionOverrides.CurrentOverrides = this.sessionOverrides;
			bool areAppliedToCurrentThread = AreAppliedToCurrentThread;
			AreAppliedToCurrentThread = true;
			return new ApplicationThreadSettingsRestoreContext(currentServiceProvider, areAppliedToCurrentThread, currentOverrides);
		}

		private sealed class ApplicationThreadSettingsRestoreContext : IDisposable
		{
			private readonly Thread thread;
			private readonly IServiceProvider applicationServiceProvider;
			private readonly bool wereAppliedToCurrentThread;
			private readonly SessionOverrides sessionOverrides;

			internal ApplicationThreadSettingsRestoreContext(IServiceProvider applicationServiceProvider, bool wereApplicationToCurrentThread, SessionOverrides sessionOverrides)
			{
				this.thread = Thread.CurrentThread;
				this.applicationServiceProvider = applicationServiceProvider;
				this.wereAppliedToCurrentThread = wereApplicationToCurrentThread;
				this.sessionOverrides = sessionOverrides;
			}

			private void Restore()
			{
				// Restore writes thread-static slots, so running it on another thread would change
				// that thread's state instead; it throws in that case.
				if (Thread.CurrentThread != this.thread)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to restore ApplicationThreadSettings from the wrong thread.");
				}
				AnalysisServices.CurrentServiceProvider = this.applicationServiceProvider;
				SessionOverrides.CurrentOverrides = this.sessionOverrides;
				ApplicationThreadSettings.AreAppliedToCurrentThread = this.wereAppliedToCurrentThread;
			}

			public void Dispose()
			{
				Restore();
			}
		}
	}
}
