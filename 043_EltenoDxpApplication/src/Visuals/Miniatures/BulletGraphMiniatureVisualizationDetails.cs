using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Represents the details of the mini-visualization controlled by the <see cref="BulletGraphMiniatureVisualization"/>.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	/// <since_internal>4.5.0</since_internal>
	[Serializable]
	[PersistenceVersion(10, 10)]
	[ApiVersion("4.5.0")]
	public sealed class BulletGraphMiniatureVisualizationDetails : MiniatureVisualizationDetails
	{
		/// <summary>
		/// For internal use only.
		/// </summary>
		/// <since_internal>4.5.0</since_internal>
		[DoNotUseOutsideAssembly]
		internal BulletGraphMiniatureVisualizationDetails()
		{
		}

		#region Serialization methods

		/// <summary>
		/// Deserialization constructor used by the serializer; this type adds no state of its own,
		/// so everything is restored by the base class. It must stay, or the type cannot be
		/// deserialized.
		/// </summary>
		BulletGraphMiniatureVisualizationDetails(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		/// <summary>Property names for <see cref="BulletGraphMiniatureVisualizationDetails"/></summary>
		/// <since_internal>4.5.0</since_internal>
		[ApiVersion("4.5.0")]
		public new abstract class PropertyNames : MiniatureVisualizationDetails.PropertyNames
		{
			/// <summary>
			/// For internal use only.
			/// </summary>
			protected PropertyNames()
			{
			}
		}
	}
}
