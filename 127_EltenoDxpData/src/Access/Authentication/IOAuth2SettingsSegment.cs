/*
 * One piece of OAuth 2 settings. Given the execution context and the intermediate settings
 * gathered so far, it returns further token settings, so a segment can read what earlier ones
 * produced. It can also describe itself for logs.
 */
using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access.Authentication
{
	internal interface IOAuth2SettingsSegment
	{
		IEnumerable<ITokenSetting<object>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, CancellationToken cancellationToken);
		string GetLogDetails();
	}
}
