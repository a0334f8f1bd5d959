/*
 * Pairs the root of a search result tree with Size, the number of nodes that
 * HierarchyFilterSearcher placed in the result dictionaries at every depth.
 */
namespace Elteno.Dxp.Application.Filters
{
    class HierarchyFilterSearchResult
    {
        private readonly HierarchyFilterNodeSearchResult root;
        private readonly int size;

        public HierarchyFilterSearchResult(HierarchyFilterNodeSearchResult root, int size)
        {
            this.root = root;
            this.size = size;
        }

        public HierarchyFilterNodeSearchResult Root
        {
            get
            {
                return root;
            }
        }

        public int Size
        {
            get
            {
                return size;
            }
        }
    }
}
