/*
 * Renders an iframe that fills its container, with an id and a zero border set through the raw
 * style attribute. The constructor assigns the source through the SourceUri setter, so it rejects
 * a null or empty URI.
 */
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.HtmlControls
{
    internal sealed class FrameWebControl : HtmlTagControl
    {
        public FrameWebControl(string sourceUri, string id)
            : base("iframe")
        {
            this.SourceUri = sourceUri;
            this.Attributes["id"] = id;
            this.Attributes["width"] = "100%";
            this.Attributes["height"] = "100%";            
            this.Attributes["style"] = "border: 0;";
        }

        public string SourceUri
        {
            get
            {
                return this.Attributes["src"];
            }
            set
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                this.Attributes["src"] = value;
            }
        }
        
    }
}
