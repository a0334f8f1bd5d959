using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines the positions of the left and right legend panels.
	/// </summary>
	/// <remarks>
	/// To access this type, import the Elteno.Dxp.Application.Visuals namespace.
	/// </remarks>
	[ImmutableAttribute]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	[Serializable]
	public sealed class LegendDock : IObjectReference
	{
		private readonly string alignment;

		/// <summary>
		/// Aligns the legend panel to the left.
		/// </summary>
		[ApiVersion("4.0.0")]
		public static readonly LegendDock Left = new LegendDock("left");

		/// <summary>
		/// Aligns the legend panel to the right.
		/// </summary>
		[ApiVersion("4.0.0")]
		public static readonly LegendDock Right = new LegendDock("right");

		/// <summary>
		/// Private, so the two static fields are the only values that can be created.
		/// </summary>
		private LegendDock(string alignment)
		{
			this.alignment = alignment;
		}

		#region IObjectReference Members

		/// <summary>
		/// Deserialization swaps any stored instance for the shared Left or Right field, so those
		/// two stay the only instances and can be compared by reference; any other stored text
		/// yields null.
		/// </summary>
		Object IObjectReference.GetRealObject(StreamingContext context)
		{
			if (alignment == "left")
				return LegendDock.Left;
			if (alignment == "right")
				return LegendDock.Right;
			return null;
		}
		#endregion
	}
}
