/*
 * Event data carrying one VisualizationIssue, set at construction and read-only afterwards, for
 * handlers of a clicked error.
 */
using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal class ErrorClickedEventArgs : EventArgs
    {
        private readonly VisualizationIssue error;

        public VisualizationIssue Error
        {
            get { return this.error; }
        }

        public ErrorClickedEventArgs(VisualizationIssue error)
        {
            this.error = error;
        }
    }
}
