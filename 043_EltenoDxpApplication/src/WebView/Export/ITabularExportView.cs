/*
 * Lets a tabular export view get and set its export settings.
 */
using Elteno.Dxp.Application.WebView.Plots;

namespace Elteno.Dxp.Application.WebView.Export
{
    internal interface ITabularExportView
    {
        TabularWebViewExportSettings ExportSettings { get; set; }
    }
}
