using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Scripting
{
	/// <summary>
	/// Represents a node value of a script argument
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal class ManagedScriptArgumentNodeValue : ManagedScriptArgumentValue
	{
		private readonly UndoableCrossReferenceProperty<DocumentNode> nodeReference;

		/// <summary>
		/// Creates an NodeValue with the given node reference.
		/// </summary>
		/// <param name="node">The node to use.</param>
		public ManagedScriptArgumentNodeValue(DocumentNode node)
		{
			// The node is held as a cross reference, not as a child. If the referenced node is
			// removed, Value becomes null and IsValid becomes false.
			this.CreateProperty(PropertyNames.NodeReference, out this.nodeReference, node);
		}

		/// <summary>
		/// Deserializing constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ManagedScriptArgumentNodeValue(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.NodeReference, out this.nodeReference);
		}

		/// <summary>
		/// Gets or sets this script arguments node reference value.
		/// </summary>
		public DocumentNode NodeReference
		{
			get
			{
				return this.nodeReference.Value;
			}
			set
			{
				this.nodeReference.Value = value;
			}
		}

		/// <summary>
		/// Returns the node value of this NodeValue.
		/// </summary>
		public override object Value
		{
			get { return this.NodeReference; }
		}

		/// <summary>
		/// Returns true if <see cref="P:NodeReference"/> is not null.
		/// </summary>
		public override bool IsValid
		{
			get { return this.NodeReference != null; }
		}

		/// <summary>
		/// The trigger for dependencies
		/// </summary>
		/// <returns></returns>
		protected override Trigger GetValueTrigger()
		{
			Trigger nodeReferenceTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.NodeReference);
			return nodeReferenceTrigger;
		}

		/// <summary>
		/// Serializes this node.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.nodeReference);
		}

		/// <summary>
		/// Property set for content properties
		/// </summary>
		public new abstract class PropertyNames : ManagedScriptArgumentValue.PropertyNames
		{
			/// <summary>
			/// Property name for the NodeReference property.
			/// </summary>
			public static readonly PropertyName NodeReference = CreatePropertyName("NodeReference");
		}
	}
}
