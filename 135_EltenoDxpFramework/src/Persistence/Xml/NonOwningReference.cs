/*
 * Immutable pairing of a target object with the type it was declared through; both values are
 * fixed by the constructor and exposed read-only.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence.Xml {
    [DoNotUseOutsideAssembly]
    internal sealed class NonOwningReference {

        private object target;
        private Type declaredType;

        public NonOwningReference(object target, Type declaredType) {
            this.target = target;
            this.declaredType = declaredType;
        }

        internal object Target {
            get {
                return target;
            }
        }

        internal Type DeclaredType {
            get {
                return declaredType;
            }
        }
    }
}
