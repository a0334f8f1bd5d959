/*
 * Wraps a DocumentNode array; NodeArray returns the same array instance that was passed in, not a
 * copy.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Persistence.Xml {
    [DoNotUseOutsideAssembly]
    internal sealed class NonOwningReferenceArray {
        
        private DocumentNode[] nodeArray;


        public NonOwningReferenceArray(DocumentNode[] nodeArray) {
            this.nodeArray = nodeArray;
        }

        internal DocumentNode[] NodeArray {
            get {
                return nodeArray;
            }
        }
    }
}
