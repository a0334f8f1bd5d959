using System;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Computations for shrinking a button bar.
    /// </summary>
    internal static class ButtonShrinkAlgorithm
    {
        /// <summary>
        /// Returns how much to shrink each button so the total shrink is at least targetShrinkage,
        /// cutting the largest excesses first down to a common level. The result is all zeros when
        /// no excess is positive. excesses must not be empty.
        /// </summary>
        public static int[] ShrinkLayout(int[] excesses, int targetShrinkage)
        {
            int[] shrinkList = new int[excesses.Length];

            //Determining the biggest excess.
            int bigExcess = excesses[0];
            foreach (int sd in excesses)
            {
                if (sd > bigExcess)
                {
                    bigExcess = sd;
                }
            }

            //Let's shortcut this algorithm. None of the excesses are positive.
            if (bigExcess <= 0)
            {
                return shrinkList;
            }

            //Let's shortcut this algorithm. We never need to shrink this much.
            if (ComputeTotalShrinkage(excesses, bigExcess, bigExcess) <= targetShrinkage)
            {
                for (int i = 0; i < excesses.Length; i++)
                {
                    shrinkList[i] = Math.Max(excesses[i], 0);
                }
                return shrinkList;
            }

            //Determining the shrinkage factor using a binary search.
            //We must have shrinkage(minShrink) <= target <= shrinkage(maxShrink).
            int minShrink = 0;
            int maxShrink = bigExcess;

            // Searches for the smallest common reduction level that meets the target. Example:
            // excesses {5,3}, target 3; a level of 2 gives 2+0=2, a level of 3 gives 3+1=4, so the
            // level is 3.
            while (maxShrink - minShrink > 1)
            {
                int midShrink = (maxShrink + minShrink) / 2;

                if (ComputeTotalShrinkage(excesses, bigExcess, midShrink) >= targetShrinkage)
                {
                    maxShrink = midShrink;
                }
                else
                {
                    minShrink = midShrink;
                }
            }

            //Generating the shrink list.
            for (int ancIndex = 0; ancIndex < shrinkList.Length; ancIndex++)
            {
                // Each button loses the part of its excess above bigExcess - maxShrink; with the
                // example above this gives shrinks of 3 and 1.
                int shrink = excesses[ancIndex] + maxShrink - bigExcess;
                if (shrink > 0)
                {
                    shrinkList[ancIndex] = shrink;
                }
                else
                {
                    shrinkList[ancIndex] = 0;
                }
            }

            return shrinkList;
        }

        /// <summary>
        /// Total shrink when every excess is cut to maxExcess - shrinkBy, counting only the
        /// positive parts.
        /// </summary>
        private static int ComputeTotalShrinkage(int[] excesses, int maxExcess, int shrinkBy)
        {
            int sum = 0;

            foreach (var excess in excesses)
            {
                int ds = excess + shrinkBy - maxExcess;
                if (ds > 0)
                {
                    sum += ds;
                }
            }

            return sum;
        }
    }
}
