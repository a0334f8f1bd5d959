using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// A conversion to change numeric values to booleans
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class NumericToBooleanConversion : ChangeDataTypeConversion
	{
		/// <summary>
		/// Creates a new converter.
		/// </summary>
		/// <param name="resultType">The data type of the result.</param>
		public NumericToBooleanConversion(DataType resultType)
			: base(resultType)
		{
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private NumericToBooleanConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	
		/// <summary>
		/// Returns the string "NumericToBoolean"
		/// </summary>
		public override string ConversionIdentifier
		{
			get { return "NumericToBoolean"; }
		}

		/// <summary>
		/// Returns "[Value] &lt;&gt; 0".
		/// </summary>
		/// <param name="inputType">The type of the input column.</param>
		/// <returns>"[Value] &lt;&gt; 0".</returns>
		public override string GetExpression(DataType inputType)
		{
			// Example: 0 gives false, while 3 and -0.5 give true. How a null input behaves depends
			// on how the expression engine handles "<>".
			return "[Value] <> 0";
		}

		/// <summary>
		/// Doesn't provide any ui data.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>Null.</returns>
		public override JsonBundle GetUiData(DataColumn column)
		{
			return null;
		}

		/// <summary>
		/// Gets the current settings for this conversion.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle stating that there are no settings.</returns>
		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);
			// The flag is false because this conversion takes no settings, but the base bundle is
			// still passed on.
			settings["hasSettings"] = false;
			return settings;
		}

		/// <summary>
		/// Sets the data for serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Assigns the settings to this conversion.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		/// <returns>A new conversion.</returns>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// Settings are ignored, so each call returns a new conversion with the same
			// ResultType.
			return new NumericToBooleanConversion(this.ResultType);
		}

		/// <summary>
		/// Add details to the builder.
		/// </summary>
		/// <param name="builder">The builder to add the details to.</param>
		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
		}
	}
}
