/*
 * Shows a small square button in a panel header, with a tooltip, CSS class and SVG icon. A click
 * either runs client script or calls back to the server, where ClickActionServer runs. Setting
 * ClickActionServer makes it take precedence over ClickActionClient.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals {
    [DoNotUseOutsideAssembly]
    internal class PanelButtonWebControl : WebControlBase {
        private readonly string cssClass;
        private readonly string svgUrl;
        private readonly string tooltip;

        public PanelButtonWebControl(string tooltip, string cssClass, string svgUrl) {
            this.tooltip = tooltip;
            this.cssClass = cssClass;
            this.svgUrl = svgUrl;
        }

        public string ClickActionClient {
            get;
            set;
        }

        public Action ClickActionServer {
            get;
            set;
        }

        /// <summary>
        /// The button is a square whose side is the box font size truncated to an int, for example
        /// 13.6 gives 13 by 13.
        /// </summary>
        internal override Size GetPreferredInnerSize(Size proposedInnerSize) {
            int fontSize = (int)this.Box.FontSize;
            return new Size(fontSize, fontSize);
        }

        /// <summary>
        /// Every callback identifier is handled the same way, by running ClickActionServer.
        /// </summary>
        protected override bool ApplyActionCore(string callbackIdentifier, string arguments) {
            this.ClickActionServer();
            return true;
        }

        protected override Box CreateBoxCore(Box parentBox) => new WebControlBox(ContainmentModel.Button[parentBox.StyleNode], this, parentBox);

        protected override HtmlDiv GetContent() {
            var result = base.GetContent();
            result.AddClass(this.cssClass);
            return result;
        }

        protected override void GetContentInitializationScripts(ScriptChanges scripts) {
            base.GetContentInitializationScripts(scripts);
            // When a server action is set, the click handler posts a server callback with empty
            // arguments. Otherwise it runs the client script text as given.
            string onClick = (this.ClickActionServer != null) ? this.GenerateScriptForServerCall(String.Empty) : this.ClickActionClient;

            // The tooltip is serialized as a JSON string literal, while svgUrl is placed between
            // single quotes as it is. The doubled braces produce literal braces around the click
            // script.
            var scriptBuilder = new ScriptChange("Elteno.Controls.PanelButton.initialize('#{0}', {1}, '{2}', function () {{ {3} }});", this.Id, JsonSerializer.Serialize(this.tooltip), this.svgUrl, onClick);
            scripts.Add(scriptBuilder);
        }
    }
}
