using System;
using System.Collections.Concurrent;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// Per-colour brush cache. Being ThreadStatic, each thread gets its own dictionary, so a paint
	/// that drawing changes (antialias, blend mode) is never shared across threads.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SkiaBrushes : BrushesImpl
	{
		[ThreadStatic]
		private static ConcurrentDictionary<Color, SfBrush> brushes;

		protected override ConcurrentDictionary<Color, SfBrush> Dictionary
		{
			get { return brushes ?? (brushes = new ConcurrentDictionary<Color, SfBrush>()); }
		}
	}
}
