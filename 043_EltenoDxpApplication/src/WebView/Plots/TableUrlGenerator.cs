/*
 * Builds a Uri for one table cell from the table layout and a request generation.
 */
using System;

namespace Elteno.Dxp.Application.WebView.Plots
{
    internal delegate Uri TableUrlGenerator(Visuals.Tables.TableLayoutInternal tableLayoutInternal, Visuals.TableCell tableCell, int requestGeneration);
}
