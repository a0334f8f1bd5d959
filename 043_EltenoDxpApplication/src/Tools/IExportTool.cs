/*
 * Describes an export command: menu and progress texts, whether it may modify the document, a
 * check on a DocumentNode, and a run inside a transaction that fills an ExportResult and yields
 * objects.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Tools
{
    internal interface IExportTool
    {
        string MenuText { get; }
        string ProgressDescription { get; }
        string ProgressTitle { get; }
        bool AllowsDocumentModification { get; }
        bool CanOperateOn(DocumentNode node);
        IEnumerable<object> ExecuteInsideTransaction(DocumentNode node, ExportResult result);
    }

}
