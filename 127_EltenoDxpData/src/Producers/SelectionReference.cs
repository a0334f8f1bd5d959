/*
 * Wraps an undoable cross-reference to a DataSelection as a serializable document node. Each
 * constructor first fills the reference property, then calls InitRuntimeProperties, which relays
 * the referenced selection's Selection property as this node's Selection property. GetObjectData
 * writes base state and then the reference, which the deserialization constructor reads back.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Data.Producers
{
	[Serializable]
	[PersistenceVersion(2, 0)]
	sealed class SelectionReference : DocumentNode
	{
		readonly UndoableCrossReferenceProperty<DataSelection> reference;

		public SelectionReference(DataSelection selection)
        {
            CreateProperty(PropertyNames.Reference, out reference, selection);
            // GetObjectData stores only the reference, so the relay is rebuilt in each constructor
            // once the reference exists.
            InitRuntimeProperties();
        }

		SelectionReference(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Reference, out this.reference);
			InitRuntimeProperties();
		}

		public DataSelection Reference
		{
			get { return this.reference.Value; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, reference);
		}

		/// <summary>
		/// Held in a static field so every instance shares one declarer.
		/// </summary>
		private static readonly StatelessDependencyDeclarer SelectionTrigger = SelectionTrigger_;

		private static Trigger SelectionTrigger_(DocumentNode node)
		{
			// Links this node's Reference property to the Selection property of the DataSelection
			// it points at.
			return Trigger.CreateMutablePropertyTrigger<DataSelection>(node, PropertyNames.Reference, DataSelection.PropertyNames.Selection);
		}

		private void InitRuntimeProperties()
		{
			this.CreateEventRelay(PropertyNames.Selection, SelectionTrigger);
		}

		new public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{ 
			}

            public static readonly PropertyName Selection = CreatePropertyName("Selection");
            public static readonly PropertyName Reference = CreatePropertyName("Reference");
		}

	}

}
