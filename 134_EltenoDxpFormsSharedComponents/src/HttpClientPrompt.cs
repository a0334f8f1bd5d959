/*
 * Installs three prompt callbacks on an HttpSettings object: accepting certificate errors,
 * choosing a client certificate, and asking for proxy credentials. Each callback wraps its dialog
 * in two layers of marshalling. The outer layer moves the call onto the application thread when
 * one is given, and the inner layer moves it onto the parent form's thread when that form needs
 * Invoke. WindowHandler supplies the dialog's owner window, or none when
 * HttpSettings.UseParentWindowWhenPrompting is off.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Forms.SharedComponents.Properties;

namespace Elteno.Dxp.Forms.SharedComponents
{
	internal static class HttpClientPrompt
	{
		public static void SetPrompts(HttpSettings settings,
			ISafeWindowHandle safeParent, string productCaption, ApplicationThread getApplicationThread, Form parentForm)
		{
			

			// Only settings is checked; a null getApplicationThread or parentForm simply makes the
			// callbacks run the dialog on the calling thread.
			Robustness.ValidateArgumentNotNull(nameof(settings), settings);

			// The dialog is passed as a function to HttpPromptHandler.HandleCertificateWarning,
			// which receives the certificate and policy errors and returns the verdict.
			settings.AllowCertificateErrors = (certificate, sslPolicyErrors) =>
			{
				return HttpPromptHandler.HandleCertificateWarning(certificate, sslPolicyErrors, (certificateInner, errors) =>
				{
					return InvokeOnApplicationThreadIfNeeded(getApplicationThread, () =>
					{
						return InvokeOnParentFormIfNeeded(parentForm, () =>
						{
							return CertificateErrorPromptDialog.AskUserIfErrorIsOk(certificateInner, errors, WindowHandler.Create(safeParent), productCaption, Resources.OAuth2_favicon);
						});
					});
				});
			};

			// This dialog takes a raw handle instead of an IWin32Window, so CreateHandle is used;
			// certificates come from the current user's personal store.
			settings.PromptForClientCertificateAuthentication =
				uri => InvokeOnApplicationThreadIfNeeded(getApplicationThread, () =>
					InvokeOnParentFormIfNeeded(parentForm, () =>
						ClientCertificateAuthenticator.PromptForCertificateIfMoreThanOne(
							uri, WindowHandler.CreateHandle(safeParent), StoreLocation.CurrentUser,
							StoreName.My, productCaption)));

			settings.PromptForProxyUsernamePassword = promptInfo => 
				InvokeOnApplicationThreadIfNeeded(getApplicationThread, () =>
					InvokeOnParentFormIfNeeded(parentForm, () =>
						ProxyAuthenticationPromptDialog.Prompt(promptInfo,
							WindowHandler.Create(safeParent), productCaption, Resources.OAuth2_favicon)));
		}

		/// <summary>
		/// Invokes the prompt on the parent window if needed.
		/// </summary>
		private static T InvokeOnParentFormIfNeeded<T>(Form parentForm, Func<T> action)
		{
			//If we don't invoke in this case the dialog will completely locked with mouse and keyboard (but somehow the system can move windows..)
			if (parentForm == null || !parentForm.InvokeRequired || !HttpSettings.UseParentWindowWhenPrompting)
			{
				// The action runs directly when there is no form, when the caller is already on
				// the form's thread, or when the parent-window option is off.
				return action();
			}

			// Control.Invoke is synchronous, so the closure has assigned returnValue before it is
			// returned.
			T returnValue = default(T);
			parentForm.Invoke((MethodInvoker)(() =>
			{
				returnValue = action();
			}));
			return returnValue;
		}

		/// <summary>
		/// Same pattern as the parent-form helper: a null thread runs the action inline, otherwise
		/// the result is carried out through the captured returnValue.
		/// </summary>
		private static T InvokeOnApplicationThreadIfNeeded<T>(ApplicationThread applicationThread, Func<T> action)
		{
			//If we don't invoke in this case the dialog may show on another monitor or even be locked in the background.
			if (applicationThread == null)
			{
				return action();
			}

			T returnValue = default(T);
			applicationThread.Invoke(new ApplicationInvocation( () =>
			{
				returnValue = action();
			}));
			return returnValue;
		}

		/// <summary>
		/// Adapts ISafeWindowHandle to IWin32Window; the handle is read anew on each Handle access,
		/// not at construction.
		/// </summary>
		private class WindowHandler : IWin32Window
		{
			private readonly ISafeWindowHandle parent;

			private WindowHandler(ISafeWindowHandle parent)
			{
				this.parent = parent;
			}

			public static IWin32Window Create(ISafeWindowHandle parent)
			{
				// A null owner leaves the dialog unowned when parent-window prompting is switched
				// off.
				if (!HttpSettings.UseParentWindowWhenPrompting)
				{
					return null;
				}
				return new WindowHandler(parent);
			}

			public static IntPtr CreateHandle(ISafeWindowHandle parent)
			{
				if (!HttpSettings.UseParentWindowWhenPrompting)
				{
					return IntPtr.Zero;
				}
				return new WindowHandler(parent).Handle;
			}

			public IntPtr Handle
			{
				get
				{
					try
					{
						// A missing parent yields IntPtr.Zero; a disposed one is logged at debug
						// level and also yields IntPtr.Zero, so the prompt still opens without an
						// owner.
						return parent?.SafeWindowHandle ?? IntPtr.Zero;
					}
					catch (ObjectDisposedException ex)
					{
						log4net.LogManager.GetLogger(typeof(HttpClientPrompt)).Debug("Could not use parent window when prompting.", ex);
						return IntPtr.Zero;
					}
				}
			}
		}
	}
}
