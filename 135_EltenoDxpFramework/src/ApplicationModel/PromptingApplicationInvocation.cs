/*
 * An invocation that returns prompt requests as a sequence; if an implementation is an iterator,
 * its body only advances as the caller enumerates the result.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal delegate IEnumerable<PromptRequest> PromptingApplicationInvocation();
}
