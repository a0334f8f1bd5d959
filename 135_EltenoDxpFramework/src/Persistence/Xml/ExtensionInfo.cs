/*
 * Holds the extension base class resolved for an extension type and checks whether a reference's
 * declared type may hold it. Construction fails with MissingComponentException when
 * ExtensionAttribute finds no base class.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence.Xml {
    [DoNotUseOutsideAssembly]
    internal class ExtensionInfo {
       
        private Type extensionBaseType;
        
        
        public ExtensionInfo(Type extensionType) {
            this.extensionBaseType = ExtensionAttribute.GetExtensionBase(extensionType);

            if (this.extensionBaseType == null) {
                throw new MissingComponentException(Localization.Format("The class {0} is marked as an extension but is not a subclass of any extension base class.", extensionType.FullName));
            }
        }

        /// <summary>
        /// Passes when the declared type equals the base class or is one of its ancestor classes.
        /// With base B deriving from A, declared A or B passes, while a subclass of B throws
        /// InvalidOperationException.
        /// </summary>
        public void CheckReference(ReferenceInfo referenceInfo) {
            Type declaredPropertyType = referenceInfo.DeclaredType;

            if (!this.extensionBaseType.Equals(declaredPropertyType)) {
                if (!this.extensionBaseType.IsSubclassOf(declaredPropertyType)) {
                    throw new InvalidOperationException(Localization.Format("The extension base class {0} cannot be referenced through the type {1}.", this.extensionBaseType.FullName, declaredPropertyType == null ? "null" : declaredPropertyType.FullName));
                }
            }
        }
    }
}
