/*
 * A share command with menu and progress texts, an enable check on a context object, and an
 * execution that yields objects.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Tools
{
    internal interface IShareTool
    {
        string MenuText { get; }
        string ProgressDescription { get; }
        string ProgressTitle { get; }
        IEnumerable<object> InternalExecute(object context, ShareToolExecutionContext executionContext);
        bool IsEnabled(object context);
    }
}
