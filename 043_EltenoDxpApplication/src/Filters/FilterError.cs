/*
 * Builds the JSON bundles used to show filter errors. Each bundle fills Title, ShortMessage,
 * ShortDescription and Details, and CreateJsonBundle also adds HelpTopicId. A data-adapter error
 * that reports an exceeded limit gets fixed resource texts and empty details; other view errors
 * pass their own messages through.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Filters
{
	[DoNotUseOutsideAssembly]
	internal static class FilterError
	{
		public static JsonBundle CreateJsonBundle(ViewHandleError viewError)
		{
			JsonBundle jsonBundle = new JsonBundle();
			jsonBundle["HelpTopicId"] = viewError.GetHelpTopicId();
			DataAdapterViewHandleError dataAdapterViewHandleError = viewError as DataAdapterViewHandleError;
			if (dataAdapterViewHandleError != null && dataAdapterViewHandleError.IsLimitExceededError())
			{
				jsonBundle["Title"] = Resources.FilterError_LimitExceededErrorTitle;
				jsonBundle["ShortMessage"] = Resources.FilterError_ShortMessage;
				jsonBundle["ShortDescription"] = Resources.FilterError_ShortDescription;
				jsonBundle["Details"] = string.Empty;
			}
			else
			{
				string shortDisplayMessage = viewError.GetShortDisplayMessage();
				string hint = viewError.GetHint();
				// When a hint exists, the description is the short message, a blank line (two
				// newlines) and then the hint. Otherwise it is just the short message.
				string text = (string.IsNullOrEmpty(hint) ? shortDisplayMessage : Localization.FormatInvariant("{0}{1}{1}{2}", shortDisplayMessage, System.Environment.NewLine, hint));
				jsonBundle["Title"] = Resources.FilterError_Title;
				jsonBundle["ShortMessage"] = shortDisplayMessage;
				jsonBundle["ShortDescription"] = text;
				jsonBundle["Details"] = viewError.GetErrorDetails();
			}
			return jsonBundle;
		}

		public static JsonBundle CreateStreamingNotSupportedJsonBundle(string message = null)
		{
			JsonBundle jsonBundle = new JsonBundle();
			jsonBundle["Title"] = Resources.FilterError_Title;
			// A non-null message replaces both the short message and the description, and an empty
			// string is kept as is. When the message is omitted, both use the
			// streaming-not-supported resource text.
			jsonBundle["ShortMessage"] = message ?? Resources.FilterError_StreamingNoSupported;
			jsonBundle["ShortDescription"] = message ?? Resources.FilterError_StreamingNoSupported;
			jsonBundle["Details"] = string.Empty;
			return jsonBundle;
		}
	}
}
