/*
 * Holds the latest highlight together with a generation number. SetHighlight stores a value and
 * returns its new generation, and TryGetHighlight returns the value only for the current
 * generation; a request with an older number gets false and default.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.WebView.Plots
{
    [DoNotUseOutsideAssembly]
    internal class HighlightManager<T>
    {
        private T highlight;

        private int generation;

        public int SetHighlight(T highlight)
        {
            lock (this)
            {
                this.highlight = highlight;
                generation++;
                return generation;
            }
        }

        public bool TryGetHighlight(int generation, out T highlight)
        {
            lock (this)
            {
                if (this.generation == generation)
                {
                    highlight = this.highlight;
                    return true;
                }
            }

            highlight = default(T);
            return false;
        }
    }
}
