/*
 * Holds parallel color and position arrays for a blend. Both constructors size the two arrays
 * equally, with one slot by default, and each setter replaces its array on its own.
 */
using System.Drawing;

namespace Elteno.Dxp.Drawing
{
	internal sealed class SfColorBlend
	{
		public SfColorBlend()
		{
			colors = new Color[1];
			positions = new float[1];
		}

		public SfColorBlend(int count)
		{
			colors = new Color[count];
			positions = new float[count];
		}

		public Color[] Colors
		{
			get => colors;
			set => colors = value;
		}

		public float[] Positions
		{
			get => positions;
			set => positions = value;
		}

		private Color[] colors;
		private float[] positions;
	}
}
