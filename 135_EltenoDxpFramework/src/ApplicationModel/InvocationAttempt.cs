/*
 * Carries one call handed to another thread: that thread runs Execute, or Abort cancels it, while
 * the caller may block in WaitUntilPerformed. Both sides share exception and performed under a
 * lock on the instance, and Monitor.PulseAll wakes waiters once an outcome is recorded.
 */
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal sealed class InvocationAttempt
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(InvocationAttempt));

		private readonly ApplicationInvocation applicationInvocation;
		private readonly string callstack;
		private readonly DocumentView documentView;
		private Exception exception;
		private bool performed;
		
		public InvocationAttempt(ApplicationInvocation applicationInvocation, bool async)
		{
			this.applicationInvocation = applicationInvocation;
			exception = null;
			performed = false;
			// Captured on the creating thread because Execute enters it with BeginUse, so the call
			// sees the creator's view, not whatever is current where it runs.
			documentView = DocumentView.UnsafeCurrent;
			
			// Captured only for asynchronous calls, and only when the toggle or trace logging is
			// on; Execute logs it if the call fails.
			if (async && (FeatureToggles.CaptureInvocationAttemptCallstack || TraceLogger.IsTraceEnabled(Log)))
				callstack = Environment.StackTrace;
		}

		internal Exception Exception
		{
			get
			{
				return exception;
			}
		}

		internal DocumentView DocumentView
		{
			get
			{
				return documentView;
			}
		}

		internal void WaitUntilPerformed()
		{
			lock (this)
			{
				// Rechecks the flag after each wake, since Execute and Abort set it before
				// pulsing.
				while (!performed)
				{
					Monitor.Wait(this);
				}

                // Cancellation, including the exception set by Abort, returns quietly; any other
                // failure is rethrown to the waiter, wrapped by the helper.
                if (exception != null && !ExceptionHelper.IsOfType(typeof(ProgressCanceledException), exception))
                    throw ExceptionHelper.TargetInvocation(exception);
			}
		}

		internal void Execute()
		{
			Exception currentException = null;
			try
			{
				using (DocumentView.BeginUse(documentView))
					applicationInvocation.Invoke();

				return;
			}
			catch (Exception e)
			{
				if (Log.IsErrorEnabled)
				{
					Log.Error("Invoke on Application Thread failed.", e);

					if (!string.IsNullOrEmpty(callstack))
						Log.Error("Stack trace of call that performed the failing invoke on Application Thread:" + Environment.NewLine + callstack);
					else
						Log.Info("No stack trace of the call that made the failing invoke has been captured. To capture and log stack trace of calls to ApplicationThread.InvokeAsynchronously(), enable TRACE level logging on 'Elteno.Dxp.Framework.ApplicationModel.InvocationAttempt'.");
				}

				currentException = e;
				return;
			}
			finally
			{
				// Runs on success and on failure, so waiters are released either way; exception
				// stays null on success.
				lock (this)
				{
					exception = currentException;
					performed = true;
					Monitor.PulseAll(this);
				}
			}
		}

		internal void Abort()
		{
			lock (this)
			{
				exception = new ProgressCanceledException("The application thread invocation was canceled.");
				performed = true;
				Monitor.PulseAll(this);
			}
		}
	}
}
