/*
 * Lets a view write an export to a stream from an argument string, and expose a tabular export
 * interface.
 */
using System.IO;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Web.Forms
{
    internal interface IWebExportable
    {
        void Export(Stream exportStream, string arguments);
        IExportableTabularVisualization GetIExportableTabularVisualization();
    }
}
