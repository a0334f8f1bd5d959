using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	using System;
	using System.Linq;
	using log4net;
	using Elteno.Dxp.Framework.Properties;

	/// <summary>
	/// Contains extension methods for <see cref="IApprovedScriptTrustIdentity"/> interface.
	/// </summary>
	internal static class ScriptTrustExtensions
	{
		/// <summary>
		/// Gets whether the current user has approved the given <paramref name="script"/>.
		/// </summary>
		/// <param name="script">The script to check approval for.</param>
		/// <returns>True if the script is approved by the current user.</returns>
		public static bool IsApprovedByCurrentUser(this IApprovedScriptTrustIdentity script)
		{
			// With no service provider or trust service, approval is reported as false rather than
			// throwing.
			if (!TryGetServiceProvider(out var serviceProvider))
				return false;
			var scriptTrustService = serviceProvider.GetService<ScriptTrustService>();
			if (scriptTrustService == null)
				return false;
			return script.IsApprovedByCurrentUser(scriptTrustService.ClientType);
		}

		/// <summary>
		/// Gets whether the current user has approved the given <paramref name="script"/> in client context.
		/// </summary>
		/// <param name="script">The script to check trust for.</param>
		/// <param name="clientType">The client type.</param>
		/// <returns>True if the script is approved by the current user.</returns>
		public static bool IsApprovedByCurrentUser(this IApprovedScriptTrustIdentity script, ClientType clientType)
		{
			return script.IsApprovedByCurrentUser(clientType, ScriptTrustService.Log);
		}

		/// <summary>
		/// Gets whether the current user has approved the given <paramref name="script"/> in client context.
		/// </summary>
		/// <param name="script">The script to check trust for.</param>
		/// <param name="clientType">The client type.</param>
		/// <param name="logger">The logger to log debug messages.</param>
		/// <returns>True if the script is approved by the current user.</returns>
		public static bool IsApprovedByCurrentUser(this IApprovedScriptTrustIdentity script, ClientType clientType, ILog logger)
		{
			// Built-in data functions are never reported as user-approved, whatever stamps they
			// carry.
			if (script.IsBuiltInDataFunction)
				return false;

			// Approval by the current user is only recognized for interactive clients; other
			// client types always get false.
			if (clientType != ClientType.Client)
				return false;

			// Counting the additional stamps enumerates them, so it is done only when debug
			// logging is on.
			if (logger.IsDebugEnabled)
			{
				string hasStampAsString = string.IsNullOrEmpty(script.ApprovalStamp) ? "no" : "one";
				logger.DebugFormat("Determining if script '{0}' is approved by the current user. There is {1} approval stamp and {2} additional stamps to check.",
					script.Name, hasStampAsString, script.AdditionalApprovalStamps.Count());
			}

			// Without a primary stamp only the additional stamps are examined.
			if (string.IsNullOrEmpty(script.ApprovalStamp))
			{
				if (logger.IsDebugEnabled)
					logger.Debug(Localization.Format("Script '{0}' has no approval stamp.", script.Name));
			}

			// The primary stamp is checked first; its success is logged as authored and approved,
			// while a match in the additional stamps is logged as approved only.
			else if (IsValidApprovalStamp(script.ApprovalStamp, script))
			{
				if (logger.IsDebugEnabled)
					logger.Debug(Localization.Format("Script '{0}' has been authored and approved by the current user.", script.Name));
				return true;
			}
			foreach (string primaryApprovalStamp in script.AdditionalApprovalStamps)
			{
				if (IsValidApprovalStamp(primaryApprovalStamp, script))
				{
					if (logger.IsDebugEnabled)
						logger.Debug(Localization.Format("Script '{0}' has been approved by the current user.", script.Name));
					return true;
				}
			}
			if (logger.IsDebugEnabled)
				logger.Debug(Localization.Format("Script '{0}' has not been approved by the current user.", script.Name));
			return false;
		}

		/// <summary>
		/// Gets whether the given <paramref name="script"/> has been approved by the current user or is trusted.
		/// </summary>
		/// <param name="script">The script to check trust for.</param>
		/// <returns>True if the script can be trusted.</returns>
		public static bool IsApprovedOrTrusted(this IApprovedScriptTrustIdentity script)
		{
			// Built-in data functions are rejected before any other rule, including programmatic
			// creation.
			if (script.IsBuiltInDataFunction)
				return false;

			// Programmatically created scripts are trusted without needing a service provider.
			if (script.CreatedProgrammatically)
				return true;

			if (!TryGetServiceProvider(out var serviceProvider))
				return false;
			// RequireService is used here, so a provider without preferences makes this throw
			// instead of returning false.
			if (script.IgnoreTrustCheck(serviceProvider.RequireService<IImmutablePreferences>()))
				return true;

			var scriptTrustService = serviceProvider.GetService<ScriptTrustService>();
			if (scriptTrustService == null)
				return false;
			// The cheaper per-user stamp check runs before the library trust lookup.
			if (script.IsApprovedByCurrentUser(scriptTrustService.ClientType))
				return true;
			// The library manager may be null here; it is passed on as it is.
			var libraryManager = serviceProvider.GetService<InternalLibraryManager>();
			return scriptTrustService.IsTrusted(script, libraryManager);
		}

		/// <summary>
		/// Gets whether the given <paramref name="script"/> is trusted in the current library.
		/// </summary>
		/// <param name="script">The script to check.</param>
		/// <returns>True if the script is trusted.</returns>
		public static bool IsTrustedInLibrary(this IApprovedScriptTrustIdentity script)
		{
			if (script.IsBuiltInDataFunction)
				return false;

			if (!TryGetServiceProvider(out var serviceProvider))
				return false;
			var scriptTrustService = serviceProvider.GetService<ScriptTrustService>();
			if (scriptTrustService == null)
				return false;
			var libraryManager = serviceProvider.GetService<InternalLibraryManager>();
			return scriptTrustService.IsTrusted(script, libraryManager);
		}

		/// <summary>
		/// Gets the current service provider, or null if it can't be obtained.
		/// </summary>
		internal static bool TryGetServiceProvider(out IServiceProvider serviceProvider)
		{
			// Returns false when no service provider is currently set; the out value is then null.
			serviceProvider = AnalysisServices.CurrentServiceProvider;
			return serviceProvider != null;
		}

		/// <summary>
		/// Gets whether the <paramref name="stamp"/> is a valid approval stamp for the current user (i.e. the hash that it represents is correct and generated by the current user).
		/// </summary>
		/// <param name="stamp">The approval stamp.</param>
		/// <param name="script">The script to validate.</param>
		static bool IsValidApprovalStamp(string stamp, IScriptTrustIdentity script)
		{
			// The stamp is valid only if it decrypts for the current user and its hash equals the
			// script's current hash, so any edit to the script invalidates it.
			return ProgressService.CurrentProgress.ExecuteSubtask(Resources.ScriptTrustApproval_IsCurrentUsersStampProgressMessage, () =>
			{
				if (!ApprovalStamp.TryDecryptApprovalStamp(stamp, out string hash))
					return false;
				return script.Hash == hash;
			});
		}
	}
}
