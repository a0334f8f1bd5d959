using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Indicates the mode used to execute property internal event handlers.
    /// </summary>
    /// <since>7.5.0</since>
    [ApiVersion("7.5.0")]
    public enum InternalEventExecutionMode
    {
        /// <summary>
        /// Executes the event handler without a view, i.e. the event handler is treated just as
        /// a command execution would be.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        ExecuteWithoutView,

        /// <summary>
        /// Executes the event handler in all views that are affected
        /// by commands in this update.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        ExecuteInAffectedViews,

        /// <summary>
        /// Executes the event handler in the currently active view.
        /// </summary>
        /// <since>7.5.0</since>
        [ApiVersion("7.5.0")]
        ExecuteInCurrentView
    }
}
