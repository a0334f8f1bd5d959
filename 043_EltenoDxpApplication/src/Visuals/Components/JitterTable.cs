/*
 * Keeps a table of 512 pseudo-random values in [-1, 1) and uses it to add a repeatable offset to a
 * value, picked by index. The offset is scaled to (UpperLimit - LowerLimit) * JitterFactor. The
 * table is rebuilt only when the factor changes, and is seeded from the factor and the direction,
 * so the same settings always give the same table. Both limits start at 0, so Jitter adds nothing
 * until the limits are set.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	internal class JitterTable
	{
		private readonly float[] jitterArray;
		private readonly JitterDirection direction;

		/// <summary>
		/// This must stay a power of two, because Jitter wraps an index with a bit mask of size - 1
		/// rather than a modulo.
		/// </summary>
		private const int jitterArraySize = 512;

		private float jitterFactor;
		private float maxJitter;
		private float upperLimit, lowerLimit;

		public JitterTable(float jitterFactor, JitterDirection jitterDirection)
		{
			jitterArray = new float[jitterArraySize];
			this.jitterFactor = jitterFactor;
			direction = jitterDirection;

			Regenerate();
			UpdateRange();
		}

		public float JitterFactor
		{
			get { return jitterFactor; }
			set
			{
				jitterFactor = value;
				Regenerate();
				UpdateRange();
			}
		}

		public float UpperLimit
		{
			get { return upperLimit; }
			set
			{
				upperLimit = value;
				UpdateRange();
			}
		}

		public float LowerLimit
		{
			get { return lowerLimit; }
			set
			{
				lowerLimit = value;
				UpdateRange();
			}
		}

		public float Jitter(int index, float value)
        {
			return Jitter(index, value, true);
		}

		public float Jitter(int index, float value, bool round)
		{
			float jitter;
			if (round)
			{
				// Masking with 511 maps any int, negative ones included, into 0..511; for example
				// 513 gives 1 and -1 gives 511.
				jitter = (float)Math.Round(maxJitter * jitterArray[index & (jitterArraySize - 1)]);
			}
			else
			{
				jitter = maxJitter * jitterArray[index & (jitterArraySize - 1)];
			}
			value += jitter;

			// If the offset would push the value past a limit, it is mirrored to the other side.
			// For example, with limits 0..200, value 195 and jitter +10, the sum 205 is over 200,
			// so the result is 205 - 20 = 185.
			if (value > upperLimit || value < lowerLimit)
			{
				value -= 2 * jitter;
			}
			return value;
		}

		private void Regenerate()
		{
			// The seed depends only on the factor and the direction, so a table can be rebuilt
			// exactly, and each direction gets its own sequence.
			Random generator = new Random((int)(jitterFactor * 1500450271.0f * ((int)direction + 1)));
			// The random start offset rotates where the sequence begins in the array; the modulo
			// below keeps every write inside the 512 slots.
			int shift = generator.Next(jitterArraySize);

			for (int i = 0; i < jitterArraySize; i++)
			{
				jitterArray[(i + shift) % jitterArraySize] = (float) (2 * generator.NextDouble() - 1);
			}
		}

		private void UpdateRange()
		{
			float range = upperLimit - lowerLimit;
			// For example, limits 0..200 with factor 0.05 give a maxJitter of 10. maxJitter is
			// updated when a limit changes and when the JitterFactor changes.
			maxJitter = range*jitterFactor;
		}
	}
}
