using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Scripting;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// The bullet graph scale defines the type of the scale axis and provides instructions for how to build it.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	/// <since_internal>4.5.0</since_internal>

	[Serializable]
	[PersistenceVersion(10, 10)]
	[ApiVersion("4.5.0")]
	public sealed class BulletGraphScaleAxis : ScaleAxisBase
	{
		private readonly Scale scale;

		internal BulletGraphScaleAxis(string name)
			: base(name, AxisConfiguration.ContinuousSingleAxis(true))
		{
			// The scale is created once as a read-only child property aligned to the bottom, named
			// after the axis. GetObjectData and the deserialization constructor must use the same
			// property name to round-trip it.
			CreateReadOnlyProperty(PrivatePropertyNames.Scale, new Scale(name, Alignment.Bottom), out this.scale);
			// Auto zoom on this axis always includes zero, so the bullet bars start from a zero
			// baseline.
			IncludeZeroInAutoZoom = true;
		}

		#region Serialization methods

		/// <summary>
		/// Restores the scale written by GetObjectData; the readonly field must be assigned here
		/// because the constructor that creates it is not run.
		/// </summary>
		BulletGraphScaleAxis(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Scale, out this.scale);
		}

		#endregion

		/// <summary>
		/// Property names for the <see cref="BulletGraphScaleAxis"/> class.
		/// </summary>
		/// <since_internal>4.5.0</since_internal>
		[ApiVersion("4.5.0")]
		public new abstract class PropertyNames : ScaleAxisBase.PropertyNames
		{
			/// <summary>
			/// For internal use only.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Property name for the scale.
			/// </summary>
			/// <since_internal>4.5.0</since_internal>
			internal static readonly PropertyName Scale = CreatePropertyName("Scale");

		}

		/// <summary>
		/// Gets the mutable properties of the scale.
		/// </summary>
		/// <since_internal>4.5.0</since_internal>
		public Scale Scale
		{ 
			[ApiVersion("4.5.0")]
			get {
				return scale;
			}
		}

		#region Internal methods
		/// <summary>
		/// Gets the <see cref="ScaleBase"/> of this axis.
		/// </summary>
		internal override ScaleBase ScaleBase
		{
			get { return this.scale; }
		}


		/// <summary>
		/// Trigger that controls the computation of the <see cref="FeatureMapDefinition"/>.
		/// </summary>
		/// <param name="node">The <see cref="DocumentNode"/> containing the trigger</param>
		/// <returns>The trigger</returns>
		internal override Trigger FeatureMapDefinition_Trigger(DocumentNode node)
		{
			// The feature map only depends on IndividualScaling, so that property alone triggers
			// recomputation.
			return Trigger.CreatePropertyTrigger(this, PropertyNames.IndividualScaling);
		}

		/// <summary>
		/// Calculates the result to be stored by the <see cref="FeatureMapDefinition"/> property.
		/// </summary>
		/// <param name="node">The <see cref="DocumentNode"/> on which this method was invoked</param>
		/// <returns>The computed <see cref="FeatureMapDefinition"/></returns>
		internal override Elteno.Dxp.Data.FeatureMapDefinition FeatureMapDefinition_Compute(DocumentNode node)
		{
			// Without individual scaling there is no feature map, and null is returned so all
			// cells share one scale.
			if (!IndividualScaling)
			{
				return null;
			}
			
			// A single "Rows" key gives each row its own scaling, under this axis name.
			List<string> keys = new List<string>();
			keys.Add("Rows");
			return new Elteno.Dxp.Data.FeatureMapDefinition(Name, keys);
		}

		#region Serialization methods

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Base data is written first, then the scale under the private name that the
			// deserialization constructor reads back.
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Scale, this.scale);
		}

		#endregion

		#endregion
	}
}
