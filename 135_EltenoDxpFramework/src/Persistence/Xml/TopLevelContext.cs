/*
 * No-op IContext: it accepts every node and reference without checking, and CheckClosed never
 * throws.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Persistence.Xml {
    [DoNotUseOutsideAssembly]
    internal class TopLevelContext : IContext {
        public void AddExtension(DocumentNode @extension, ExtensionInfo extensionInfo) {
        }

        public void AddNonExtension(DocumentNode node) {
        }

        public void AddReference(DocumentNode referencedNode, ReferenceInfo referenceInfo) {
        }

        public void CheckClosed() {
            
        }

    }
}
