/*
 * Wraps a function client behind two calls, one running an invocation and one asking for
 * credentials. Each yields prompt requests.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    [DoNotUseOutsideAssembly]
    internal interface IFunctionClientWrapper
    {
        IEnumerable<PromptRequest> RunFunction(DataFunctionInvocation invocation);
        IEnumerable<PromptRequest> PromptForCredentials();
    }
}
