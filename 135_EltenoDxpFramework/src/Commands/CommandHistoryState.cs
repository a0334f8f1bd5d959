/*
 * Phases a command history can be in; Idle is first and so is the default value zero, while the
 * others label running work such as executing, rolling back, raising events or reading.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssembly]
    internal enum CommandHistoryState
    {
        Idle,
        Executing,
        Unexecuting,
        Reexecuting,
        RollbackingAggregated,
        Rollbacking,
        RaisingEvents,
        RaisingHighlightEvents,
        Reading,
        SettingUpInternalEventHandlers
    }
}
