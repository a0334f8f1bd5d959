/*
 * Collects tray settings for the axes of the owning trellis and sends them as the "AxisTrays"
 * array. Rows-and-columns mode visits the row, column and page axes in that order; any other mode
 * visits only the panel axis.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
[DoNotUseOutsideAssembly]
internal class LegendTrellisItemPart
:LegendItemPart<LegendTrellisItem>
{
protected override void PopulateCore(JsonBundle bundle)
{
var trellis=Item.Context.GetAncestor<Trellis>();
var axisSettings=new List<JsonBundle>();
System.Action<TrellisAxis> handleAxis=delegate(Elteno.Dxp.Application.Visuals.TrellisAxis trellisAxis)
{
var plotExpression=trellisAxis.PlotExpression;
// An axis is skipped only when its plot expression is both empty and valid, so an empty but
// invalid expression still gets a tray.
if(plotExpression.IsEmpty&&plotExpression.IsValid)
{
return;
}
var infoBundle=CreateAxisTraySettings(trellisAxis);
axisSettings.Add(infoBundle);
};
if(trellis.TrellisMode==TrellisMode.RowsColumns)
{
handleAxis(trellis.RowAxis);
handleAxis(trellis.ColumnAxis);
handleAxis(trellis.PageAxis);
}
else
{
handleAxis(trellis.PanelAxis);
}
bundle["AxisTrays"]=axisSettings.ToArray();
}
public LegendTrellisItemPart(LegendTrellisItem item, Elteno.Dxp.Application.Visuals.Styles.SequenceContainerBox box, Elteno.Dxp.Application.Layout.Orientation legendOrientation): base(item,box,legendOrientation,false,true)
{
}
}
}
