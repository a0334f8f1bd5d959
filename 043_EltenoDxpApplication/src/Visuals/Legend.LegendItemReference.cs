namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;

	public sealed partial class Legend
	{
		/// <summary>
		/// An object representing a legend item reference.
		/// </summary>
		[Serializable]
		[PersistenceVersion(2, 0)]
		private class LegendItemReference : DocumentNode
		{
			/// <summary>
			/// Encapsulates metadata about LegendItemReference properties.
			/// </summary>
			public new abstract class PropertyNames : DocumentNode.PropertyNames
			{
				/// <summary>
				/// The internal protected constructor because this class should not be instantiated.
				/// </summary>
				protected PropertyNames()
				{
				}

				/// <summary>
				/// The name of the item stored in this reference.
				/// </summary>
				internal static readonly PropertyName Item = DocumentNode.PropertyNames.CreatePropertyName("Item");
			}

			/// <summary>
			/// A cross reference, so this node points at the legend item without owning it; the
			/// item may be null after load.
			/// </summary>
			private readonly UndoableCrossReferenceProperty<LegendItem> item;

			/// <summary>
			/// Initializes a new instance of the <see cref="LegendItemReference"/> class.
			/// </summary>
			/// <param name="item">The item.</param>
			internal LegendItemReference(LegendItem item)
			{
				this.CreateProperty(PropertyNames.Item, out this.item, item);
			}

			/// <summary>
			/// Gets the legend item.
			/// </summary>
			internal LegendItem Item
			{
				get { return this.item.Value; }
			}

			/// <summary>
			/// Deserializing constructor. For internal use only.
			/// </summary>
			/// <param name="info">The serialization info.</param>
			/// <param name="context">The streaming context.</param>
			protected LegendItemReference(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				this.DeserializeProperty(info, context, PropertyNames.Item, out this.item);
			}

			/// <inheritdoc />
			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				this.SerializeProperty(info, context, this.item);
			}
		}
	}
}
