using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies the alignment of a Horizontal Legend's content.
	/// </summary>
	[Serializable]
	[ApiVersion("12.0.0")]
	[Immutable]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	public sealed class HorizontalAlignment : IObjectReference
	{
		/// <summary>
		/// Aligns content to left.
		/// <para>
		/// DXP API Version: 12.0.0
		/// </para>
		/// </summary>
		[ApiVersion("12.0.0")]
		public static readonly HorizontalAlignment Left = new HorizontalAlignment("left");

		/// <summary>
		/// Aligns content to center.
		/// <para>
		/// DXP API Version: 12.0.0
		/// </para>
		/// </summary>
		[ApiVersion("12.0.0")]
		public static readonly HorizontalAlignment Center = new HorizontalAlignment("center");

		/// <summary>
		/// Aligns content to right.
		/// <para>
		/// DXP API Version: 12.0.0
		/// </para>
		/// </summary>
		[ApiVersion("12.0.0")]
		public static readonly HorizontalAlignment Right = new HorizontalAlignment("right");

		/// <summary>
		/// The single field is what gets serialized; GetRealObject maps it back to the shared
		/// static instance, so reference comparison against Left, Center and Right keeps working
		/// after loading.
		/// </summary>
		private readonly string alignment;
		private HorizontalAlignment(string alignment)
		{
			this.alignment = alignment;
		}

		/// <summary>
		/// Called after deserialization to swap the freshly created copy for the matching static
		/// instance. An unrecognized value yields null, so such a stream loads as no alignment.
		/// </summary>
		object IObjectReference.GetRealObject(StreamingContext context)
		{
			switch (this.alignment)
			{
				case "left":
					return Left;
				case "center":
					return Center;
				case "right":
					return Right;
				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the alignment.
		/// </summary>
		public override string ToString()
		{
			// The null guard covers an instance whose field was never set, so ToString always
			// returns a string.
			return alignment ?? string.Empty;
		}
	}
}
