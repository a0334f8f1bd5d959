using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies where to dock the horizontal legend.
	/// </summary>
	[Serializable]
	[ApiVersion("12.0.0")]
	[Immutable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	public sealed class HorizontalLegendDock : IObjectReference
	{
		/// <summary>
		/// Docks the horizontal legend at the top of the plot area.
		/// <para>
		/// DXP API Version: 12.0.0
		/// </para>
		/// </summary>
		[ApiVersion("12.0.0")]
		public static readonly HorizontalLegendDock Top = new HorizontalLegendDock("top");

		/// <summary>
		/// Docks the horizontal legend at the bottom of the plot area.
		/// <para>
		/// DXP API Version: 12.0.0
		/// </para>
		/// </summary>
		[ApiVersion("12.0.0")]
		public static readonly HorizontalLegendDock Bottom = new HorizontalLegendDock("bottom");

		/// <summary>
		/// The single field is what gets serialized; GetRealObject maps it back to the shared Top
		/// or Bottom instance, so reference comparison keeps working after loading.
		/// </summary>
		private readonly string alignment;
		private HorizontalLegendDock(string alignment)
		{
			this.alignment = alignment;
		}

		/// <summary>
		/// An unrecognized stored value yields null, so such a stream loads as no dock.
		/// </summary>
		object IObjectReference.GetRealObject(StreamingContext context)
		{
			switch (this.alignment)
			{
				case "top":
					return Top;
				case "bottom":
					return Bottom;
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the alignment.
		/// </summary>
		public override string ToString()
		{
			// The null guard keeps ToString from returning null.
			return alignment ?? string.Empty;
		}
	}
}
