using System;
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
	/// <summary>
	/// Like the ordinary UndoablePropertyNullValue, but objects of this type are also
	/// used by UndoablePropertyManager as placeholders for nullable values. This means
	/// that setting a value causes Equals() to be called on this instance, and if it returns
	/// true, the instance is mutated with the new validity span instead of being added
	/// as a second item in the linked list. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class NullableUndoablePropertyNullValue : IDocumentNodeChild {

		private ValiditySpan validitySpan;
		private readonly StyledPropertyName propertyName;

		public NullableUndoablePropertyNullValue(ValiditySpan validitySpan, StyledPropertyName propertyName) {
			this.validitySpan = validitySpan;
			this.propertyName = propertyName;
		}

		public ValiditySpan ValiditySpan {
			get { return validitySpan; }
			set { validitySpan = value; }
		}

		public StyledPropertyName PropertyName {
			get { return propertyName; }
		}

		/// <summary>
		/// Always returns a new array one longer with this instance last; the input array is never
		/// modified. For example, 3 children give a 4-slot array with this at index 3.
		/// </summary>
		public void AddToChildren(IDocumentNodeChild[] children, out IDocumentNodeChild[] newChildren) {
			int childCount = children.Length;
			newChildren = new IDocumentNodeChild[childCount + 1];
			Array.Copy(children, newChildren, childCount);
			newChildren[childCount] = this;
		}
	}
}
