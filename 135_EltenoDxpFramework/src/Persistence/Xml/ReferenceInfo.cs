/*
 * Describes where a reference to a document node occurs and through which declared type.
 * ExtensionInfo.CheckReference compares against DeclaredType, and ExtensionContext uses ToString
 * to list illegal occurrences. The concrete kinds cover a field, a one-dimensional array element,
 * a multidimensional array element and the root.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence.Xml {
    [DoNotUseOutsideAssembly]
    internal abstract class ReferenceInfo {
        private Type declaredType;

        protected ReferenceInfo(Type declaredType) {
            this.declaredType = declaredType;
        }

        /// <summary>
        /// Settable after construction, so a later CheckReference compares against whatever value
        /// was last assigned.
        /// </summary>
        public Type DeclaredType {
            get {
                return this.declaredType;
            }
            set {
                this.declaredType = value;
            }
        }
    }
    
    [DoNotUseOutsideAssembly]
    internal class FieldReferenceInfo : ReferenceInfo {
        private string fieldName;
        private string containingTypeName;

        /// <summary>
        /// The containing type is kept only as a name, used solely in ToString.
        /// </summary>
        public FieldReferenceInfo(Type declaredType, string containingTypeName, string fieldName) : base(declaredType) {
            this.fieldName = fieldName;
            this.containingTypeName = containingTypeName;
        }

        public override string ToString() {
            return Internal.Utilities.Localization.Format("the field {0} of type {1} in class {2}", this.fieldName, this.DeclaredType.FullName, this.containingTypeName);
        }
    }
    
    [DoNotUseOutsideAssembly]
    internal class ArrayReferenceInfo : ReferenceInfo {
        private int index;

        /// <summary>
        /// For arrays the declared type is the element type, not the array type.
        /// </summary>
        public ArrayReferenceInfo(Type elementType, int index) : base(elementType) {
            this.index = index;
        }

        public override string ToString() {
            return Localization.Format("the element at index {0} in an array with elements of type {1}", this.index, this.DeclaredType.FullName);
        }
    }
    
    [DoNotUseOutsideAssembly]
    internal class MultiDimensionalArrayReferenceInfo : ReferenceInfo {
        /// <summary>
        /// Kept as a preformatted string because a multidimensional position has several
        /// coordinates.
        /// </summary>
        private string index;

        public MultiDimensionalArrayReferenceInfo(Type declaredType, string index) : base(declaredType) {
            this.index = index;
        }

        public override string ToString() {
            return Localization.Format("the element at index {0} in an array with elements of type {1}", this.index, this.DeclaredType.FullName);
        }
    }
    
    [DoNotUseOutsideAssembly]
    internal class RootReferenceInfo : ReferenceInfo {
        /// <summary>
        /// Describes the top-level object itself; its declared type is the root's type.
        /// </summary>
        public RootReferenceInfo(Type elementType) : base(elementType) {
        }

        public override string ToString() {
            return Localization.Format("the root of type {0}",this.DeclaredType.FullName);
        }
    }
}
