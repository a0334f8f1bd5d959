using System.Drawing;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Used to configure a render operation.
	/// </summary>
	[ApiVersion("7.12.0")]
	public sealed class RenderResultSettings
	{
		private readonly Size size;
		private ImageResolution resolution;
		private StyleSheet overrideStyleSheet;
		private string overrideStyleSheetHtmlCssJson;

		/// <summary>
		/// Creates a new instance of the <see cref="RenderResultSettings"/> class.
		/// </summary>
		/// <param name="size">The the preferred size of the image. Both width and height must be positive. Note that if the actual size of the
		/// rendered result is different, transparent space (whitespace) will be added or the image will be cut off at the edges relative to the upper
		/// left corner, depending on the direction of the size change. Setting <see cref="Resolution"/> to <see cref="ImageResolution.High"/> doubles
		/// the final output size of the image.</param>
		[ApiVersion("7.12.0")]
		public RenderResultSettings(Size size)
		{
			// A zero or negative width or height is rejected at construction, and the size cannot
			// change afterwards.
			Robustness.Validate(size.Width > 0 && size.Height > 0, $"Both width and height must be positive.");

			this.size = size;
			resolution = ImageResolution.Normal;
		}

		/// <summary>
		/// Sets or gets the resolution. The default is <see cref="ImageResolution.Normal"/>.
		/// </summary>
		public ImageResolution Resolution
		{
			[ApiVersion("7.12.0")]
			get => resolution;
			[ApiVersion("7.12.0")]
			set => resolution = value;
		}

		/// <summary>
		/// The preferred size of the image. Note that if the actual size of the
		/// rendered result is different, transparent space (whitespace) will be added or the image will be cut off at the edges relative to the upper
		/// left corner, depending on the direction of the size change. Setting Resolution to <see cref="ImageResolution.High"/> doubles
		/// the final output size of the image.
		/// </summary>
		public Size Size
		{
			[ApiVersion("7.12.0")]
			get => size;
		}

		/// <summary>
		/// High resolution doubles the pixel count per side; a 400 by 300 size yields an 800 by 600
		/// image.
		/// </summary>
		internal int DevicePixelRatio => Resolution == ImageResolution.High ? 2 : 1;

		internal StyleSheet OverrideStyleSheet => overrideStyleSheet;

		internal string OverrideStyleSheetHtmlCssJson => overrideStyleSheetHtmlCssJson;

		internal ExportRenderContext ExportRenderContext { get; set; }

		/// <summary>
		/// The style sheet and its CSS JSON are set together so the two overrides always come from
		/// the same call and are never null once set.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void SetOverrideStyle(StyleSheet styleSheet, string cssJson)
		{
			Robustness.ValidateArgumentNotNull(nameof(styleSheet), styleSheet);
			Robustness.ValidateArgumentNotNull(nameof(cssJson), cssJson);

			overrideStyleSheet = styleSheet;
			overrideStyleSheetHtmlCssJson = cssJson;
		}
	}
}
