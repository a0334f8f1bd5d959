/*
 * Adds no behaviour of its own; construction passes the context and options straight to
 * GoogleCredentialsPromptModel.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;

namespace Elteno.Dxp.Data.Adapters.GA4 {
	internal sealed class GA4CredentialsPromptModel : GoogleCredentialsPromptModel {
		public GA4CredentialsPromptModel(IDataAdapterExecutionContext context, CredentialsPromptOptions options) : base(context, options) { }
	}
}
