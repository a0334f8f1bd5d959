/*
 * Callback run when a prompt finishes, taking an Exception as its only argument.
 */
using System;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal delegate void PromptFinishedHandlerCallback(Exception e);
}
