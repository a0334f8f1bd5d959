using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// Plain text layout settings, read by SkiaGraphics when it lays text out; it owns no native
	/// resources.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaStringFormat : IStringFormatImpl
	{
		/// <summary>
		/// Each call makes a new format with the defaults: near alignment both ways, no flags, no
		/// trimming.
		/// </summary>
		public static IStringFormatImpl GenericDefault => new SkiaStringFormat();

		public SfStringAlignment Alignment { get; set; } = SfStringAlignment.Near;

		public SfStringFormatFlags FormatFlags { get; set; }

		public GraphicsBackend ImplBackend => GraphicsBackend.Skia;

		public SfStringAlignment LineAlignment { get; set; } = SfStringAlignment.Near;

		public SfStringTrimming Trimming { get; set; } = SfStringTrimming.None;

		public void Dispose()
		{
		}
	}
}
