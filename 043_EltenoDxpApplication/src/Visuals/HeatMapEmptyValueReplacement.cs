using System.Web;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents an option for how to replace missing values in a heatmap.
	/// </summary>
	/// <seealso cref="HeatMapEmptyValueReplacementData"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public abstract class HeatMapEmptyValueReplacement : ISerializable
	{
		#region Construction
		/// <summary>
		/// Internal constructors keep the set of replacement kinds closed to the subclasses defined
		/// in this assembly.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal HeatMapEmptyValueReplacement()
		{ }

		/// <summary>
		/// The base class stores nothing, so subclasses read their own values from the same info
		/// after this constructor runs.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal HeatMapEmptyValueReplacement(SerializationInfo info, StreamingContext context)
		{ }

		#endregion

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapEmptyValueReplacementConstant"/>.
		/// </summary>
		/// <param name="constantValue">A constant value to be used as a replacement.</param>
		/// <returns>A new instance of <see cref="HeatMapEmptyValueReplacementConstant"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapEmptyValueReplacementConstant CreateConstantEmptyValueReplacement(double constantValue)
		{
			return new HeatMapEmptyValueReplacementConstant(constantValue);
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapEmptyValueReplacementColumnAverage"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapEmptyValueReplacementColumnAverage"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapEmptyValueReplacementColumnAverage CreateColumnAverageEmptyValueReplacement()
		{
			return new HeatMapEmptyValueReplacementColumnAverage();
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapEmptyValueReplacementRowAverage"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapEmptyValueReplacementRowAverage"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapEmptyValueReplacementRowAverage CreateRowAverageEmptyValueReplacement()
		{
			return new HeatMapEmptyValueReplacementRowAverage();
		}

		/// <summary>
		/// Factory method that creates an instance of <see cref="HeatMapEmptyValueReplacementRowInterpolation"/>.
		/// </summary>
		/// <returns>A new instance of <see cref="HeatMapEmptyValueReplacementRowInterpolation"/>.</returns>
		[ApiVersion("3.1.0")]
		public static HeatMapEmptyValueReplacementRowInterpolation CreateRowInterpolationEmptyValueReplacement()
		{
			return new HeatMapEmptyValueReplacementRowInterpolation();
		}

		/// <summary>
		/// The explicit interface method forwards to the internal virtual one so that subclasses
		/// can add values without exposing serialization publicly.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info, context);
		}

		/// <summary>
		/// Overrides must call this base method first and then add their own named values.
		/// </summary>
		[Protected]
		internal virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{ }
	}

	/// <summary>
	/// Replacement option indicating that a constant value should be used
	/// to replace missing values.
	/// </summary>
	/// <seealso cref="HeatMapEmptyValueReplacement"/>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapEmptyValueReplacementConstant : HeatMapEmptyValueReplacement
	{
		/// <summary>
		/// Readonly, so a constant replacement never changes after it is created or restored.
		/// </summary>
		readonly double value;

		[DoNotUseOutsideAssembly]
		internal HeatMapEmptyValueReplacementConstant(double constantValue)
		{
			this.value = constantValue;
		}

		private HeatMapEmptyValueReplacementConstant(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key "Value" must match the name written in GetObjectData, or saved documents
			// will not load.
			this.value = info.GetDouble("Value");
		}

		/// <summary>
		/// Gets the constant value to replace missing values with.
		/// </summary>
		public double Value
		{
			[ApiVersion("3.1.0")]
			get { return this.value; }
		}

		internal static string DisplayName
		{
			get { return Resources.HeatMapEmptyValueReplacementConstant_DisplayName; }
		}

		internal string DisplayNameWithValue
		{
			// The value is formatted through Localization, so the text depends on the current
			// culture, for example 2.5 against 2,5.
			get { return Localization.Format(Resources.HeatMapEmptyValueReplacementConstant_DisplayNameWithValue, this.value); }
		}

		internal override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The key written here is the one read back by the deserialization constructor.
			info.AddValue("Value", this.value);
		}
	}
}
