using System;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// A pseudo-random number generator using the MT19937 Mersenne Twister algorithm, so a given
	/// seed always gives the same sequence.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class MersenneTwister : Random
	{
		private const int N = 624;
		private const int M = 397;
		private const uint MatrixA = 0x9908b0dfU;
		private const uint UpperMask = 0x80000000U;
		private const uint LowerMask = 0x7fffffffU;

		private readonly uint[] mt = new uint[N];
		private int mti;

		/// <summary>
		/// Creates a generator started from the given seed.
		/// </summary>
		/// <param name="seed">The seed.</param>
		public MersenneTwister(int seed)
		{
			mt[0] = (uint)seed;
			for (mti = 1; mti < N; mti++)
			{
				mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
			}
		}

		/// <summary>
		/// Gets the next 32-bit value of the sequence.
		/// </summary>
		private uint NextUInt32()
		{
			uint y;
			if (mti >= N)
			{
				int kk;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}

				for (; kk < N - 1; kk++)
				{
					y = (mt[kk] & UpperMask) | (mt[kk + 1] & LowerMask);
					mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}

				y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				mti = 0;
			}

			y = mt[mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680U;
			y ^= (y << 15) & 0xefc60000U;
			y ^= y >> 18;
			return y;
		}

		/// <summary>
		/// Gets a number in [0, 1).
		/// </summary>
		protected override double Sample()
		{
			return NextUInt32() * (1.0 / 4294967296.0);
		}

		/// <inheritdoc />
		public override int Next()
		{
			return (int)(NextUInt32() >> 1);
		}

		/// <summary>
		/// Gets a number from <paramref name="minValue"/> up to but not including
		/// <paramref name="maxValue"/>.
		/// </summary>
		public override int Next(int minValue, int maxValue)
		{
			if (minValue > maxValue)
			{
				throw new ArgumentOutOfRangeException("minValue");
			}

			long range = (long)maxValue - minValue;
			return (int)(minValue + (long)(Sample() * range));
		}

		/// <inheritdoc />
		public override double NextDouble()
		{
			return Sample();
		}
	}
}
