/*
 * Memoizes one value per type: Get looks the type up under a lock, runs the calculator outside the
 * lock on a miss, then locks again to store the result.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal sealed class CachedTypeProperty<T>
	{
		public delegate T Calculator(System.Type type);

		private Calculator calculator;
		private Dictionary<System.Type, T> results = new Dictionary<System.Type, T>();

		public CachedTypeProperty(Calculator calculator)
		{
			this.calculator = calculator;
		}

		public T Get(System.Type type)
		{
			//
			// Check if already exists.
			//
			T result;
			lock (results)
			{
				if (results.TryGetValue(type, out result))
					return result;
			}

			//
			// Not cached, then calculate it.
			//
			result = calculator(type);

			//
			// Cache result
			//
			lock (results)
			{
				// If two threads miss at once, both calculate, but the first result stored wins
				// and is returned to both.
				if (results.ContainsKey(type))
					return results[type]; // Return precalculated result
				results.Add(type, result);
			}
			return result;
		}
	}
}
