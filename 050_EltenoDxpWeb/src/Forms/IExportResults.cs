/*
 * Disposable collector that records an export result under a Guid identifier.
 */
using System;
using Elteno.Dxp.Application.Tools;

namespace Elteno.Dxp.Web.Forms
{
    internal interface IExportResults : IDisposable
    {
        void AddResult(Guid id, ExportResult result);
    }
}
