using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// The base class of the undoable properties that hold a single value (a plain value or a
	/// cross reference to a document node).
	/// </summary>
	[NotPersisted]
	[EltenoInternal]
	[Serializable]
	public abstract class UndoablePropertyNode : UndoableNode
	{
		[DoNotUseOutsideAssembly]
		internal UndoablePropertyNode(PropertyName propertyName)
			: base(propertyName)
		{
		}

		/// <summary>
		/// Secondary constructor. For use in serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected UndoablePropertyNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
