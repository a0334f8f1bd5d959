using System;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Visuals.Maps
{
	#region InitialExtent

	/// <summary>
	/// Starting view area of the map chart, recomputed on each render until a valid extent has been
	/// captured.
	/// </summary>
	[Serializable]
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityTypeAdded(36, 0)]
	internal class InitialExtent : StatefulRuntimeProperty<GeographicExtent>
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public InitialExtent() : base(null) { }

		/// <summary>
		/// Deserializing constructor.
		/// </summary>
		public InitialExtent(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Encapsulates the logic for updating the value. Is typically called by the UpdateNexValue method.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <returns>The new value.</returns>
		internal override GeographicExtent ComputeNextValue(GeographicExtent oldValue)
		{
			// A valid extent is returned unchanged, so only a null or invalid value is replaced
			// with the chart's reset view extent; later renders cannot move the initial view.
			return oldValue?.IsValid == true
				? oldValue //Never overwrite valid extents
				: Context.GetAncestor<MapChart>().ExtentForResetViewExtent;
		}
		/// <summary>
		/// Creates the trigger that will result in the UpdateNextValue method being called.
		/// </summary>
		/// <returns>The render trigger of the map chart.</returns>
		internal override Trigger CreateTrigger()
		{
			//The new extent depends on the DataExtent that is computed by the renderer,
			//so trigger in render pass, when the DataExtent has been updated
			return Context.GetAncestor<MapChart>().GetRenderTrigger();
		}
	}
	#endregion
}
