using System;
using System.Collections.Concurrent;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Skia
{
	/// <summary>
	/// Per-colour pen cache. Being ThreadStatic, each thread gets its own dictionary, so a paint
	/// that drawing changes (antialias, blend mode) is never shared across threads.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SkiaPens : PensImpl
	{
		[ThreadStatic]
		private static ConcurrentDictionary<Color, SfPen> pens;

		protected override ConcurrentDictionary<Color, SfPen> Dictionary
		{
			get { return pens ?? (pens = new ConcurrentDictionary<Color, SfPen>()); }
		}
	}
}
