/*
 * Kinds of execution a document view can be in; Normal is the zero default, the rest mark special
 * contexts.
 */
namespace Elteno.Dxp.Framework.Commands
{
    internal enum DocumentViewExecutionState
    {
        Normal,
        ExecutingInternalEventHandlerWithoutView,
        ExecutingInvariantKeeper,
        EvaluatingRuntimeProperty
    }
}
