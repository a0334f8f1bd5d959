/*
 * Holds a DataView2 as a mapper reference in an undoable cross-reference property, created by the
 * public constructor or restored on deserialization and written back in GetObjectData. Both
 * constructors then install event relays: changes to the referenced view's columns surface as
 * Values changes, and changes to its view definition surface as ViewDefinition changes. Identifier
 * and ComputeHashValue throw NotSupported, so the view is reached only through HasReference and
 * Reference.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.NameMappers
{
	using Elteno.Dxp.Internal;

	[Serializable]
	[DoNotUseOutsideAssemblyAttribute]
	[InternalNotPersisted]
	internal class DataView2Reference : MapperReference
	{
		private readonly UndoableCrossReferenceProperty<DataView2> view;

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public DataView2Reference(DataView2 dataView)
		{
			// The property must exist before InitEventRelays, because both relay triggers are
			// declared against PropertyNames.Reference.
			CreateProperty(PropertyNames.Reference, out view, dataView);
			InitEventRelays();
		}

		private DataView2Reference(SerializationInfo info, StreamingContext context)
		: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Reference, out view);
			InitEventRelays();
		}

		/// <summary>
		/// Throws NotSupported, so callers that need an identifier cannot use this reference.
		/// </summary>
		public override string Identifier
		{
			get { throw ExceptionHelper.NotSupported("Not supported by data views"); }
		}

		public override bool HasReference
		{
			// False when the cross-reference holds no view.
			get { return (view.Value != null); }
		}

		/// <summary>
		/// Provides read access to the data view.
		/// </summary>
		public DataView2 Reference
		{
			get { return view.Value; }
		}

		public override HashValue ComputeHashValue()
		{
			throw ExceptionHelper.NotSupported("Does not make sense for this reference.");
		}

		/// <summary>
		/// Called when serializing the node.
		/// </summary>
		/// <param name="info">the serialization info.</param>
		/// <param name="context">the streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, view);
		}

		private void InitEventRelays()
		{
			// Relays a change to the Columns property of the view held in Reference as a change of
			// Values.
			CreateEventRelay(Columns.MapperReference.PropertyNames.Values,
				delegate(DocumentNode node)
				{
					return Trigger.CreateMutablePropertyTrigger<DataView2>(node,
						PropertyNames.Reference,
						new PropertyName[] { DataView2.PropertyNames.Columns });
				}, EventRelayMode.PropagateEventsInAffectedViews);
			// The view decides what counts as a definition change through
			// GetViewDefinitionTrigger; unlike the Values relay, no EventRelayMode is passed here.
			CreateEventRelay(PropertyNames.ViewDefinition, delegate(DocumentNode node)
			{
				return Trigger.CreateMutablePropertyTrigger(node,
					PropertyNames.Reference, delegate(DataView2 n)
					{
						return n.GetViewDefinitionTrigger();
					});
			});
		}

		/// <summary>
		/// Provides names of properties available in instances of <see cref="DataView2Reference"/>.
		/// </summary>
		public new abstract class PropertyNames : Columns.MapperReference.PropertyNames
		{
			/// <summary>
			/// Don't instantiate these.
			/// </summary>
			protected PropertyNames()
			{
			}

			public static readonly PropertyName ViewDefinition = CreatePropertyName("ViewDefinition");
		}
	}
}
