namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Small numeric helpers as extension methods.
	/// </summary>
	internal static class NumericExtensions
	{
		/// <summary>
		/// Gets <paramref name="value"/> limited to the range from <paramref name="min"/> to
		/// <paramref name="max"/>, both included.
		/// </summary>
		internal static int Clamp(this int value, int min, int max)
		{
			if (value < min)
			{
				return min;
			}

			return value > max ? max : value;
		}
	}
}
