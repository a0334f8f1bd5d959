/*
 * Delegate for an add-data step that returns the prompt requests it needs shown. Because the
 * result is an IEnumerable, the requests may be produced lazily as the caller enumerates them.
 */
using System.Collections.Generic;

using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal delegate IEnumerable<PromptRequest> AddDataPromptingOperation();
}
