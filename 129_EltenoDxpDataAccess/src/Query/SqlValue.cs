using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// Represents an abstract SQL type for scalar values.
	/// </summary>
	[ImmutableObject(true)]
	[DataAccessApi]
	public sealed class ExternalTypeInfo
	{
		/// <summary>
		/// Instantiates an external SQL type from a name and optional precision and scale.
		/// </summary>
		/// <param name="typeName">the name of the SQL type.</param>
		/// <param name="precision">the type precision (optional).</param>
		/// <param name="scale">the type scale (optional), relevant for floating point types only; must not exceed <paramref name="precision"/>.</param>
		public ExternalTypeInfo(String typeName, Int32? precision, Int32? scale)
		{
			// Only this constructor checks the name; the JSON bundle constructor can leave
			// TypeName null.
			if (String.IsNullOrWhiteSpace(typeName))
			{
				throw new ArgumentException("typeName is empty or whitespace");
			}
			this.TypeName = typeName;
			this.Precision = precision;
			this.Scale = scale;
		}

		/// <summary>
		/// Instantiates an external SQL type from a name.
		/// </summary>
		/// <param name="typeName">the name of the SQL type.</param>
		public ExternalTypeInfo(String typeName)
			: this(typeName, null, null)
		{
		}

		/// <summary>
		/// Instantiates an external SQL type from a name and precision.
		/// </summary>
		/// <param name="typeName">the name of the SQL type.</param>
		/// <param name="precision">the type precision (optional).</param>
		public ExternalTypeInfo(String typeName, Int32? precision)
			: this(typeName, precision, null)
		{

		}

		internal ExternalTypeInfo(JsonBundle bundle)
		{
			// A missing key yields a null TypeName. Precision and Scale stay null unless their
			// keys are present, which matches ToJsonBundle, since it writes them only when they
			// have a value.
			this.TypeName = bundle.GetString(nameof(TypeName), null);
			if (bundle.ContainsKey(nameof(Precision)))
			{
				this.Precision = bundle.GetInt(nameof(Precision), 0);
			}
			if (bundle.ContainsKey(nameof(Scale)))
			{
				this.Scale = bundle.GetInt(nameof(Scale), 0);
			}
		}

		/// <summary>
		/// Gets the SQL type name. 
		/// </summary>
		public String TypeName { get; }


		/// <summary>
		/// Gets the optional type precision.
		/// </summary>
		public Int32? Precision { get; }

		/// <summary>
		/// Gets the optional type scale.
		/// </summary>
		public Int32? Scale { get; }

		/// <summary>
		/// Returns a string representation of this instance.
		/// </summary>
		/// <returns> A string that represents the instance.</returns>
		public override String ToString()
		{
			// Missing parts are dropped from the list, so a scale with no precision prints as
			// "NAME(scale)", the same output as a precision alone. Example: ("DECIMAL", 10, 2)
			// gives "DECIMAL(10, 2)".
			return (!Precision.HasValue && !Scale.HasValue)
				? this.TypeName
				: $"{this.TypeName}({String.Join(", ",new int?[] { Precision, Scale}.Where(x => x.HasValue))})";
		}

		/// <summary>
		/// Creates a JSON bundle representing this instance.
		/// </summary>
		/// <returns>a JSON bundle.</returns>
		public JsonBundle ToJsonBundle()
		{
			JsonBundle b = new JsonBundle();

			b[nameof(TypeName)] = TypeName;
			if (Precision.HasValue)
				b[nameof(Precision)] = Precision;
			if (Scale.HasValue)
				b[nameof(Scale)] = Scale;
			return b;
		}

		#region Structural Comparison

		/// <summary>
		/// Compares instance to the other instance with structural equality semantics. For the purpose of structural comparison,
		/// <see cref="TypeName"/>, <see cref="Precision"/> and <see cref="Scale"/> are compared.
		/// </summary>
		/// <param name="right">other object</param>
		/// <returns>lexical comparison results</returns>
		public Int32 StructuralCompareTo(ExternalTypeInfo right)
		{
			// The class is sealed, so this check only tells apart a right side of a different
			// runtime type. A null right throws here.
			Int32 typeTypeCompare = String.CompareOrdinal(
				GetType().FullName, right.GetType().FullName
			);
			if (typeTypeCompare != 0)
			{
				return typeTypeCompare;
			}

			Int32 typeNameCompare = String.CompareOrdinal(
				TypeName, right.TypeName
			);
			if (typeNameCompare != 0)
			{
				return typeNameCompare;
			}

			// analyze precision presence, return nonzero if present on one but not the other,
			// else analyze as integer

			Int32? precisionCompare;
			if (this.Precision.HasValue)
			{
				if (right.Precision.HasValue)
				{
					// Difference of the values. Example: precision 10 against 8 gives 2. Extreme
					// values could overflow and wrap the sign.
					precisionCompare = this.Precision.Value - right.Precision.Value;
					if (precisionCompare != 0)
					{
						return precisionCompare.Value;
					}
				}
				else
				{
					// A present value sorts after an absent one, so (NAME, 5) comes after (NAME).
					return 1;
				}
			}
			else if (right.Precision.HasValue)
			{
				return -1;
			}

			// analyze scale presence, return nonzero if present on one but not the other
			// else analyze as integer

			Int32? scaleCompare;
			if (this.Scale.HasValue)
			{
				if (right.Scale.HasValue)
				{
					// Same scheme as precision: difference if both are set, otherwise present
					// sorts after absent.
					scaleCompare = this.Scale.Value - right.Scale.Value;
					if (scaleCompare != 0)
					{
						return scaleCompare.Value;
					}
				}
				else
				{
					return 1;
				}
			}
			else if (right.Scale.HasValue)
			{
				return -1;
			}

			// conclude that this and right are structurally equal at this point.
			return 0;
		}

		#endregion

		#region Equality overrides

		/// <summary>
		/// Tests instance equality. For the purpose of equality comparison,
		/// <see cref="TypeName"/>, <see cref="Precision"/>, and <see cref="Scale"/> members are compared.
		/// </summary>
		/// <param name="obj">potentially, an instance of this class</param>
		/// <returns>true if this object is of the same type as the parameter object and all members are considered structurally
		/// equal, as determined by <see cref="StructuralCompareTo(ExternalTypeInfo)" />, false otherwise</returns>
		public override Boolean Equals(Object obj)
		{
			ExternalTypeInfo externalTypeInfo = obj as ExternalTypeInfo;
			// Equality is defined by the structural comparison, so it agrees with
			// ExternalTypeInfoComparer returning zero.
			return externalTypeInfo != null && StructuralCompareTo(externalTypeInfo) == 0;
		}

		/// <summary>
		/// Returns a hashcode appropriate for use in a hashtable.
		/// </summary>
		/// <returns>the integer hashcode value</returns>
		public override Int32 GetHashCode()
		{
			Int32 hash = 23;
			// The hash mixes in the same fields as the comparison, so equal instances hash alike.
			// A null TypeName from the bundle constructor depends on how GetHashCodeOrdinal
			// handles null.
			hash = hash * 37 + this.TypeName.GetHashCodeOrdinal();
			if (Scale != null)
			{
				hash = hash * 37 + Scale.GetHashCode();
			}
			if (Precision != null)
			{
				hash = hash * 37 + Precision.GetHashCode();
			}
			return hash;
		}

		#endregion
	}

	/// <summary>
	/// Instances of this class are comparers for <see cref="ExternalTypeInfo"/>.
	/// </summary>
	[DataAccessApi]
	public sealed class ExternalTypeInfoComparer : IComparer<ExternalTypeInfo>
	{
		/// <summary>
		/// Compares types with structural comparison semantics. For the purpose of structural comparison,
		/// <see cref="ExternalTypeInfo.TypeName"/>, <see cref="ExternalTypeInfo.Precision"/> and <see cref="ExternalTypeInfo.Scale"/> are compared.
		/// </summary>
		/// <param name="x">left type to compare</param>
		/// <param name="y">right type to compare</param>
		/// <returns>lexical comparison results</returns>
		public Int32 Compare(ExternalTypeInfo x, ExternalTypeInfo y)
		{
			// There is no null handling; a null x throws, and a null y throws inside
			// StructuralCompareTo.
			return x.StructuralCompareTo(y);
		}
	}
}
