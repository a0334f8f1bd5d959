/*
 * Lazily enumerates orderings of 0 to n-1 starting from the identity. Each ordering is built by
 * moving every element left past its neighbours until it meets one it is constrained with, so
 * constrained pairs keep their relative order. All recursive calls share one state array.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class VarolRotemAlgorithm
	{
		private readonly int[] state;
		private readonly ColumnConstraints columnConstraints;
		private int workCount;

		public VarolRotemAlgorithm(int columnCount, ColumnConstraints columnConstraints)
		{
			this.columnConstraints = columnConstraints;
			this.state = new int[columnCount];

			for (int i = 0; i < columnCount; i++)
			{
				this.state[i] = i;
			}

			workCount = 0;
		}

		public IEnumerable<int[]> Compute()
		{
			return Compute(0);
		}

		private IEnumerable<int[]> Compute(int position)
		{
			// Counts recursive calls and checks for cancellation once every 10000 of them.
			workCount++;

			if (workCount > 10000)
			{
				workCount = 0;
				ProgressService.CurrentProgress.CheckCancel();
			}

			if (position >= state.Length)
			{
				// A copy is yielded because the shared state keeps changing afterwards.
				int[] array = new int[state.Length];

				// we can safely do a blit here
				state.CopyTo(array, 0);
				yield return array;
			}
			else
			{
				foreach (int[] permutation in Compute(position + 1))
				{
					yield return permutation;
				}

				// Moves the element at position leftward one swap at a time, yielding every
				// completion after each swap.
				int i = position;
				for (; i > 0; --i)
				{
					int value = state[i];
					int value2 = state[i - 1];
					if (columnConstraints.AreConstrained(value2, value))
					{
						break;
					}

					state[i - 1] = value;
					state[i] = value2;
					foreach (int[] permutation in Compute(position + 1))
					{
						yield return permutation;
					}
				}

				// Rotates the moved element back to position, so state is restored for the caller.
				// For example, [2, 0, 1] with i = 0 and position 2 becomes [0, 1, 2].
				int head = state[i];
				for (int j = i; j < position; ++j)
				{
					state[j] = state[j + 1];
				}

				state[position] = head;
			}
		}
	}
}
