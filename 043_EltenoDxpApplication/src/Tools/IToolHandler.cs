/*
 * Runs share tools, export tools on document nodes, or Tool instances, each TryExecute returning a
 * bool.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Tools
{
    internal interface IToolHandler
    {
        bool TryExecute(IShareTool tool, object context);
        bool TryExecute<T>(IExportTool tool, T node) where T : DocumentNode;
        bool TryExecute(Tool tool, object context);
    }
}
