using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>Easier to use dto for base options objects on http needs.</summary>
	[EltenoInternal(Justification = "Internal API to connectors.")]
	public class RetryOptions
	{
		/// <summary>Return settings that avoids duplicate request.</summary>
		public static RetryOptions NoDuplicates => new RetryOptions {AllowRetryToCauseDuplicateRequests = false };

		/// <summary>Return settings that avoid any retry.</summary>
		public static RetryOptions NoRetry => new RetryOptions {MaxNoOfRetry = 0};

		/// <summary>Return settings that allows duplicate request.</summary>
		public static RetryOptions AllowDuplicates => new RetryOptions { AllowRetryToCauseDuplicateRequests = true };

		/// <summary>
		/// The three presets below return a new instance on every read, so changing one never
		/// affects another caller.
		/// </summary>
		internal Action CheckCancel { get; set; }

		internal bool AllowRetryToCauseDuplicateRequests { get; set; }

		internal bool IsRetryDelaySet => RetryDelay >= TimeSpan.Zero;

		internal bool IsMaxNoOfRetrySet => MaxNoOfRetry >= 0;

		internal Action OnRetryAction { get; set; }

		internal string RequestLoggingFunctionName { get; set; }

		// -1 means not set
		internal int MaxNoOfRetry { get; set; } = -1;

		// negative value means not set
		internal TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(-1);

		/// <summary>
		/// When false the retry context marks re-authentication as already tried, so an
		/// unauthorized response is never re-authenticated.
		/// </summary>
		internal bool AllowReAuthenticate { get; set; } = true;
	}
}
