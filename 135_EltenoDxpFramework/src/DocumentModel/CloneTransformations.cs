using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A (possibly empty) set of clone-time properties describing how things should be cloned,
	/// in addition to what the node itself describes through its method implementations.
	/// 
	/// Clone transformations *only* apply to the "main" clone, the one explicitly asked for, and not
	/// any subsequent clones, i.e. Documents are not cloned dependent on how Views are cloned.
	/// </summary>
	internal class CloneTransformations
	{
		/// <summary>
		/// Receives the original type, the node and its serialization data, and returns the type to
		/// use for the clone.
		/// </summary>
		public Func<Type, Node, SerializationInfo, Type> TypeTransform { get; set; }
		/// <summary>
		/// Maps an original cross-reference target to the node the clone should point at.
		/// </summary>
		public Func<DocumentNode, DocumentNode> CrossReferenceTargetTransform { get; set; } 		
	}
}
