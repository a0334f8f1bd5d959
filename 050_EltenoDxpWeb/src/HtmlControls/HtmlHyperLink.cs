/*
 * Renders an anchor whose href and target are stored as attributes, while the image URL and text
 * are kept in fields and written as inner content.
 */
using System.Text;

namespace Elteno.Dxp.Web.HtmlControls
{
	internal sealed class HtmlHyperLink : HtmlTagControl
	{
		private string imageUrl;
		private string text;

		public HtmlHyperLink() : base("a")
		{}

		public string ImageUrl
		{
			get
			{
				return this.imageUrl;
			}
			set
			{
				this.imageUrl = value;
			}
		}

		public string NavigateUrl
		{
			get
			{
				return this.Attributes["href"];
			}
			set
			{
				this.Attributes["href"] = value;
			}
		}

		public string Target
		{
			get
			{
				return this.Attributes["target"];
			}
			set
			{
				this.Attributes["target"] = value;
			}
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				this.text = value;
			}
		}


		internal override void RenderInnerHtmlCore(StringBuilder builder)
		{
			// An image URL takes precedence over text: the text becomes the image's alt attribute
			// and the image gets no border. Without an image, the text is appended unencoded, so
			// it must already be valid HTML.
			if (!string.IsNullOrEmpty(this.imageUrl))
			{
				HtmlImage image = new HtmlImage();
				image.ImageUrl = this.imageUrl;
				image.Style["border"] = "none";
				if (!string.IsNullOrEmpty(this.text))
					image.Attributes["alt"] = this.text;
				image.RenderCore(builder);
			}
			else if (!string.IsNullOrEmpty(this.text))
			{
				builder.Append(this.text);
			}
		}
	}
}
