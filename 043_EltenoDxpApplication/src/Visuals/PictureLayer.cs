namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Data;
	using Range = Elteno.Dxp.Data.Range;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A map chart layer based on a picture.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Obsolete("Use Elteno.Dxp.Application.Visuals.Maps.ImageLayer instead.")]
	public sealed class PictureLayer : MapChartLayer
	{
		internal PictureLayer() : base()
		{
			this.CreateEventRelays();
		}

		/// <summary>
		/// Both relays are needed so listeners on XExtent and YExtent are notified when the
		/// underlying image layer's ranges change, since these properties hold no value of their
		/// own.
		/// </summary>
		private void CreateEventRelays()
		{
			this.CreateEventRelay(PropertyNames.XExtent, XExtentTrigger, EventRelayMode.PropagateEventsInAffectedViews);
			this.CreateEventRelay(PropertyNames.YExtent, YExtentTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		private static Trigger XExtentTrigger_(DocumentNode node)
		{
			// XExtent is not stored on this layer; its change notifications come from the XRange
			// property of the image layer resolved from the context.
			return Trigger.CreatePropertyTrigger(((PictureLayer)node).ImageLayer, Visuals.ImageLayer.PropertyNames.XRange);
		}

		private static Trigger YExtentTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((PictureLayer)node).ImageLayer, Visuals.ImageLayer.PropertyNames.YRange);
		}

		/// <summary>
		/// Declared after the trigger methods but initialized as static fields, so they exist
		/// before any constructor calls CreateEventRelays.
		/// </summary>
		private static readonly StatelessDependencyDeclarer XExtentTrigger = new StatelessDependencyDeclarer(XExtentTrigger_);
		private static readonly StatelessDependencyDeclarer YExtentTrigger = new StatelessDependencyDeclarer(YExtentTrigger_);

		private ImageLayer ImageLayer
		{
			// Resolved from the context on every access; all forwarding members depend on an
			// ImageLayer service being registered there.
			get { return this.Context.GetService<ImageLayer>(); }
		}

        /// <summary>
		/// A set of property names for the <see cref="PictureLayer"/> document node.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PictureLayer.PropertyNames"/> class.
			/// </summary>
			protected PropertyNames() : base()
			{

			}

			/// <summary>
			/// The XExtent property which is the extent in data coordinates of the picture on the horizontal axis.
			/// </summary>
			/// <remarks>Programmers using Elteno.Dxp.Application.Visuals should use this PropertyName and its associated get and set methods instead of relying on the Set and GetPropertyValue(PropertyName) methods if they need to use the type-safe members. This is especially important when using the properties with get/set properties. </remarks>
			/// <example>
			/// <code>
			/// public void GetAndChange(Visual visual)
			/// {
			///		var picturelayer = visual.As&lt;PictureLayer&gt;();
			///		
			///		picturelayer.XExtent = new Range(-10,10);
			///		
			/// }
			/// </code>
			/// </example>
			[ApiVersion("2.0")]
			public static readonly PropertyName XExtent = CreatePropertyName("XExtent");

			/// <summary>
			/// The YExtent property which is the extent in data coordinates of the picture on the vertical axis.
			/// </summary>
			/// <remarks>Programmers using Elteno.Dxp.Application.Visuals should use this PropertyName and its associated get and set methods instead of relying on the Set and GetPropertyValue(PropertyName) methods if they need to use the type-safe members. This is especially important when using the properties with get/set properties.</remarks>
			/// <example>
			/// <code>
			/// public void GetAndChange(Visual visual)
			/// {
			///		var picturelayer = visual.As&lt;PictureLayer&gt;();
			///		
			///		picturelayer.YExtent = new Range(-10,10);
			///		
			/// }
			/// </code>
			/// </example>
			[ApiVersion("2.0")]
			public static readonly PropertyName YExtent = CreatePropertyName("YExtent");
		}

		/// <summary>
		/// Gets or sets the extent in data coordinates of the picture on the horizontal axis.
		/// </summary>
		[ApiVersion("2.0")]
		public Range XExtent
		{
			// Reads and writes go straight to the image layer, so setting XExtent here changes the
			// image layer's XRange and the reverse.
			[ApiVersion("2.0")]
			get { return this.ImageLayer.XRange; }
			[ApiVersion("2.0")]
			set { this.ImageLayer.XRange = value; }
		}

		/// <summary>
		/// Gets or sets the extent in data coordinates of the picture on the vertical axis.
		/// </summary>
		[ApiVersion("2.0")]
		public Range YExtent
		{
			[ApiVersion("2.0")]
			get { return this.ImageLayer.YRange; }
			[ApiVersion("2.0")]
			set { this.ImageLayer.YRange = value;}
		}

		[ApiVersion("2.0")]
		public override string Name
		{
			// The layer's name is the image layer's name; this class keeps none of its own.
			[ApiVersion("2.0")]
			get { return this.ImageLayer.Name; }
		}

		/// <summary>
		/// Relays are not serialized, so a deserialized layer must create them again exactly as the
		/// normal constructor does.
		/// </summary>
		private PictureLayer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.CreateEventRelays();
		}

		/// <summary>
		/// Adds nothing beyond the base data, since the extents live on the image layer.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
