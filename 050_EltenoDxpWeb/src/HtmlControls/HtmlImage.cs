/*
 * Renders an img element with src and alt attributes. Being always a leaf, it self-closes and
 * never renders inner content or children.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class HtmlImage : HtmlTagControl
	{
		public HtmlImage() : base("img")
		{}

		public string Alt
		{
			get
			{
				return this.Attributes["alt"];
			}
			set
			{
				this.Attributes["alt"] = value;
			}
		}

		public string ImageUrl
		{
			get
			{
				return this.Attributes["src"];
			}
			set
			{
				this.Attributes["src"] = value;
			}
		}

		internal override bool IsAlwaysLeaf
		{
			get
			{
				return true;
			}
		}
	}
}
