/*
 * Renders a text box on the export sheet by emitting a client script call. The call passes the
 * text as JSON together with the box's bounds, CSS classes, inline CSS, single-line flag and
 * vertical alignment.
 */
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// Represents a text element in the generated view
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ExportSheetTextElementView : ExportSheetElementView<Page>
    {
        readonly Box box;
        readonly bool singleLine;


        public ExportSheetTextElementView(Page model, Box box, string text, bool singleLine)
            : base(model)
        {
            // Null text is rejected here, so Text is never null for any instance.
            Robustness.ValidateArgumentNotNull("text", text);
            this.box = box;
            this.Text = text;
            this.singleLine = singleLine;
        }


        public string Text
        {
            get;
        }


        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, Page snapshotNode)
        {
            // The base script is appended first, so the text box initialization follows it in the
            // same builder.
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            var textElementData = new JsonBundle()
                .Add("text", this.Text)
                .Add("bounds", this.box.GetBounds().ToBundle())
                .Add("classes", this.box.GetHtmlCssClassesString())
                .Add("css", this.box.GetElementCssBundle())
                .Add("singleLine", singleLine)
                .Add("verticalAlign", box.VerticalTextAlign.ToString());

            // The view Id goes between single quotes and the bundle follows as JSON text, giving a
            // call of the form initializeTextBox('id', {...}).
            scriptBuilder.AppendFormat("Elteno.Export.View.initializeTextBox('{0}', {1});", this.Id, textElementData.ToJson());
        }
    }
}
