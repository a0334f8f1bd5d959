/*
 * Serves SVG bytes as image/svg+xml with sandbox CSP headers that allow scripts, falling back to
 * an empty svg element when given null.
 */
using System.Text;

namespace Elteno.Dxp.Application.WebView
{
	internal sealed class SvgReadResult : ReadResult
	{
		private readonly byte[] svg;

		public SvgReadResult(byte[] svg)
		{
			this.svg = svg ?? Encoding.UTF8.GetBytes("<svg></svg>");
		}

		public override string[] HttpHeaders => SandboxHeaders;
		private static readonly string[] SandboxHeaders =
		{
			"content-security-policy: sandbox allow-scripts",
			"x-content-security-policy: sandbox allow-scripts",
		};

		protected override HttpContent GetContentCore()
		{
			return new HttpContent("image/svg+xml", this.svg);
		}
	}
}
