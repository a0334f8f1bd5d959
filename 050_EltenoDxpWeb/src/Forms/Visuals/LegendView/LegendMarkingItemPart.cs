/*
 * Builds the JSON for a legend's marking entry: the document's markings as choices, the one the
 * visualization uses, whether it may be changed, and optionally a laid-out style box. PopulateCore
 * finds the owning visualization and passes its author-mode flag and the part's Box to the static
 * CreateSettings, whose result goes under the "Marking" key.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Utilities;
using Elteno.Dxp.Web.Typed;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
[DoNotUseOutsideAssembly]
internal class LegendMarkingItemPart: LegendItemPart<LegendMarkingItem>
{
/// <summary>
/// Author mode makes the item show even when the base part reports no content.
/// </summary>
public override bool HasContent { get { return IsInAuthorMode() || base.HasContent; } }

/// <summary>
/// A null containerBox skips the layout step, so the result then has no "box" key.
/// </summary>
internal static JsonBundle CreateSettings(Visualization visualization,bool isInAuthorMode,[Nullable] Box containerBox)
{
var dm=((DocumentNode)visualization).Context.GetService<DataManager>();
var markings=dm.Markings;
var bundle=new JsonBundle();
// The "None" entry is checked only when the visualization has no marking reference; it is inserted
// at index 0 so it heads the list.
var none=new JsonBundle();
none["text"]=WebControlResources.DataTableTray_None;
none["enabled"]=true;
none["checked"]=visualization.Data.MarkingReference==null;
// A marking is checked when its name equals the referenced marking's name. The border colour
// scales each channel to three quarters with integer division, e.g. RGB(200, 100, 50) gives (150,
// 75, 37), and the three-argument FromArgb makes it fully opaque.
var items=markings.Select(m=>new JsonBundle{["text"]=m.Name,["enabled"]=true,["checked"]=(visualization.Data.MarkingReference!=null&&m.Name==visualization.Data.MarkingReference.Name),["color"]=ColorTranslator.ConvertToJavaScriptColor(m.Color),["bordercolor"]=ColorTranslator.ConvertToJavaScriptColor((System.Drawing.Color.FromArgb(m.Color.R*3/4,m.Color.G*3/4,m.Color.B*3/4)))}).ToList();
items.Insert(0,none);
bundle["items"]=items.ToArray();
var lm=((DocumentNode)visualization).Context.GetService<LicenseManager>();
// Changing is allowed only in author mode and when at least one of the three licensed features is
// enabled.
bundle["canChange"]=(isInAuthorMode&&(lm.IsEnabled(LicensedFeatures.SimpleVisualizationProperties)||lm.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties)||lm.IsEnabled(LicensedFeatures.ChangeColumnSelector)));
// The TextValueBox built below reads this "text" value back through bundle.GetString, so it must
// be set before the layout step.
bundle["text"]=visualization.Data.MarkingReference==null?WebControlResources.DataTableTray_None:visualization.Data.MarkingReference.Name;
if(visualization.Data.MarkingReference!=null)
{
var color=visualization.Data.MarkingReference.Color;
bundle["color"]=ColorTranslator.ConvertToJavaScriptColor(color);
bundle["bordercolor"]=ColorTranslator.ConvertToJavaScriptColor((System.Drawing.Color.FromArgb(color.R*3/4,color.G*3/4,color.B*3/4)));
}
if(containerBox!=null)
{
// With a marking the item gets a colour icon before its text; without one it has just the text.
// Both end in a transparent button box.
var sequenceBox=new HorizontalSequenceContainerBox(Elteno.Dxp.Framework.Styles.ContainmentModel.Selector,containerBox);
var itemContainmentModel=Elteno.Dxp.Framework.Styles.ContainmentModel.SelectorTrayItem;
Box itemBox;
if(visualization.Data.MarkingReference!=null)
{
itemBox=new IconTextButtonBox(itemContainmentModel,sequenceBox,(b)=>new ColorBox(Elteno.Dxp.Framework.Styles.ContainmentModel.Icon,b,ColorInfo.FromColor(visualization.Data.MarkingReference.Color)),(b)=>new TextValueBox(Elteno.Dxp.Framework.Styles.ContainmentModel.TextBox,b,bundle.GetString("text",null)),(b)=>new ColorBox(Elteno.Dxp.Framework.Styles.ContainmentModel.Button,b,ColorInfo.Transparent));
}
else
{
itemBox=new TextButtonBox(itemContainmentModel,sequenceBox,(b)=>new TextValueBox(Elteno.Dxp.Framework.Styles.ContainmentModel.TextBox,b,bundle.GetString("text",null)),(b)=>new ColorBox(Elteno.Dxp.Framework.Styles.ContainmentModel.Button,b,ColorInfo.Transparent));
}
sequenceBox.AddChild(itemBox);
// Layout runs within a fixed 1000 by 1000 bound before ToBundle serializes the sequence.
sequenceBox.PerformLayout(1000,1000);
bundle["box"]=sequenceBox.ToBundle(true);
}
return bundle;
}
protected override void PopulateCore(JsonBundle bundle)
{
var visualization=Item.Context.GetAncestor<Visualization>();
// Passing the part's own Box means a "box" entry is produced whenever this part has one.
var infobundle=CreateSettings(visualization,IsInAuthorMode(),Box);
bundle["Marking"]=infobundle;
bundle["itemId"]=Item.DocumentNodeId.ToString();
}

public LegendMarkingItemPart(LegendMarkingItem item,SequenceContainerBox box,Orientation legendOrientation): base(item,box,legendOrientation,false,true)
{
}

}
}
