/*
 * Sends a legend text item to the client as its text plus a serialized TextBox style box nested in
 * the part's Box.
 */
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
[DoNotUseOutsideAssembly]
internal class LegendTextItemPart
:LegendItemPart<LegendTextItem>
{
protected override void PopulateCore(JsonBundle bundle)
{
bundle["Text"]=Item.Text;
// The cast on null selects the StyleSheet constructor overload; the new box is created as a child
// of the part's Box.
var textbox = new Elteno.Dxp.Application.Visuals.Styles.Box(Elteno.Dxp.Framework.Styles.ContainmentModel.TextBox,Box,(Elteno.Dxp.Framework.Styles.StyleSheet)null);
bundle["TextBox"]=textbox.ToBundle(true);
}
public LegendTextItemPart(LegendTextItem item, Elteno.Dxp.Application.Visuals.Styles.SequenceContainerBox box, Elteno.Dxp.Application.Layout.Orientation legendOrientation): base(item,box,legendOrientation,false,false)
{
}
}
}
