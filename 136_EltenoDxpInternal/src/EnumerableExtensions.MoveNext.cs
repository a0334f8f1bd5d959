using System.Collections.Generic;

namespace Elteno.Dxp.Internal
{
    static partial class EnumerableExtensions
    {
        /// <summary>
        /// Moves <paramref name="enumerator"/> to its next element. A <see cref="MoveNextException"/>
        /// (a source telling that one element failed) skips that element when
        /// <paramref name="continueOnMoveNextException"/> is set, and is thrown on otherwise.
        /// </summary>
        private static bool MoveNextJobBatchEnumerator<T>(IEnumerator<T> enumerator, bool continueOnMoveNextException)
        {
            while (true)
            {
                try
                {
                    return enumerator.MoveNext();
                }
                catch (MoveNextException) when (continueOnMoveNextException)
                {
                }
            }
        }
    }
}
