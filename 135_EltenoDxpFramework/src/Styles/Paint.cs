using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// Represent a fill or stroke mechanism in Svg.
	/// </summary>
	[Serializable]
	[PersistenceVersion(15, 0)]
	internal struct Paint : IEquatable<global::Elteno.Dxp.Framework.Styles.Paint>
	{
		private readonly ColorInfo color;
		private readonly PaintType paintType;
		
		private static readonly global::Elteno.Dxp.Framework.Styles.Paint currentColor = new global::Elteno.Dxp.Framework.Styles.Paint(PaintType.CurrentColor);
		private static readonly global::Elteno.Dxp.Framework.Styles.Paint none = new global::Elteno.Dxp.Framework.Styles.Paint(PaintType.None);

		/// <summary>
		/// Initializes a new instance of the <see cref="Paint"/> struct.
		/// </summary>
		/// <param name="color">Color for fill or stroke.</param>
		public Paint(ColorInfo color)
		{
			this.color = color;
			this.paintType = PaintType.Color;
		}

		private Paint(PaintType paintType)
		{
			this.paintType = paintType;
			// Non-colour paints always carry Transparent, so two None or two CurrentColor
			// instances compare equal even though == also compares color.
			this.color = global::Elteno.Dxp.Framework.Styles.ColorInfo.Transparent;
		}

		/// <summary>
		/// Gets the none paint (no fill/stroke).
		/// </summary>
		public static global::Elteno.Dxp.Framework.Styles.Paint None { get { return none; } }

		/// <summary>
		/// Gets the color of the fill/stroke.
		/// </summary>
		public ColorInfo Color { get { return this.color; } }

		/// <summary>
		/// Gets a value indicating whether this instance has color.
		/// </summary>
		public bool HasColor { get { return this.paintType == PaintType.Color; } }

		internal static Paint CurrentColor { get { return currentColor; } }

		/// <summary>
		/// Checks if two paint objects are equal.
		/// </summary>
		/// <param name="p1">Paint 1.</param>
		/// <param name="p2">Paint 2.</param>
		/// <returns>True if same paint.</returns>
		public static bool operator ==(global::Elteno.Dxp.Framework.Styles.Paint p1, global::Elteno.Dxp.Framework.Styles.Paint p2)
		{
			return p1.paintType == p2.paintType && p1.color == p2.color;
		}

		/// <summary>
		/// Checks if two paint objects are not equal.
		/// </summary>
		/// <param name="p1">Paint 1.</param>
		/// <param name="p2">Paint 2.</param>
		/// <returns>True, if not same paint.</returns>
		public static bool operator !=(global::Elteno.Dxp.Framework.Styles.Paint p1, global::Elteno.Dxp.Framework.Styles.Paint p2)
		{
			return !(p1 == p2);
		}

		/// <summary>
		/// Returns a value indicating whether this instance and a specified Object represent the same type and value.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if they are equal otherwise false.</returns>
		public override bool Equals(object obj)
		{
			// Only a boxed Paint can match; null or any other type gives false.
			return obj is Paint && this == (Paint)obj;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>The hash code for this instance.</returns>
		public override int GetHashCode()
		{
			// Uses the same two fields as ==, so equal paints hash alike. An int-backed enum
			// hashes to its value, so Color (2) gives 74 plus the colour's hash.
			return this.paintType.GetHashCode() * 37 + this.color.GetHashCode();
		}

		/// <summary>
		/// Returns the string representation of this instance.
		/// </summary>
		/// <returns>The string representation of this instance.</returns>
		public override string ToString()
		{
		    return Localization.FormatInvariant("[{0}, {1}]", paintType, color);
		}

		internal string ToHtmlCss()
		{
			switch (this.paintType)
			{
				case PaintType.None:
					return "none";
				case PaintType.CurrentColor:
					return "currentColor";
				default:
					// Only PaintType.Color reaches here.
					return this.Color.ToCssColor();
			}
		}

		bool IEquatable<Paint>.Equals(Paint other)
		{
			// Goes through Equals(object), so other is boxed on every call.
			return this.Equals((object)other);
		}

		/// <summary>
		/// Keep None first: as value 0 it is what default(Paint) gets, and the hash multiplies
		/// these values, so reordering changes hash codes.
		/// </summary>
		private enum PaintType
		{
			None,
			CurrentColor,
			Color,
		}
	}
}
