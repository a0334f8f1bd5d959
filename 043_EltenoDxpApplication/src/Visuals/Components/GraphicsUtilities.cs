using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Helpers for temporary changes to the state of a graphics object.
	/// </summary>
	internal static class GraphicsUtilities
	{
		/// <summary>
		/// Sets the text rendering hint of a graphics object and puts the previous hint back when
		/// disposed.
		/// </summary>
		internal sealed class TextHintResetter : IDisposable
		{
			private readonly SfGraphics graphics;
			private readonly SfTextRenderingHint previousHint;
			private bool disposed;

			public TextHintResetter(SfGraphics graphics, SfTextRenderingHint textRenderingHint)
			{
				this.graphics = graphics ?? throw new ArgumentNullException(nameof(graphics));
				this.previousHint = graphics.TextRenderingHint;
				graphics.TextRenderingHint = textRenderingHint;
			}

			public void Dispose()
			{
				if (!this.disposed)
				{
					this.graphics.TextRenderingHint = this.previousHint;
					this.disposed = true;
				}
			}
		}
	}
}
