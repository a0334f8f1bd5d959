using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// A conversion, defined by a Cmd expression, that is used for converting to a new column as a calc column.
	/// Example: A conversion from a TimeSpan to the number of minutes as a string
	///     INTEGER([Value] / TimeSpan(0, 1, 0, 0, 0)) || "minutes"
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class ConversionExpressionFromExpression : ConversionExpression
	{
		private readonly string expression;
		private readonly ConversionExpressionType expressionType;

		/// <summary>
		/// Creates a new conversion that uses the supplied expression for generating the column.
		/// </summary>
		/// <param name="expression">The expression that will be used when the analysis generates the new column.</param>
		/// <param name="expressionType">The expression type of this conversion.</param>
		public ConversionExpressionFromExpression(string expression, ConversionExpressionType expressionType)
		{
			// The expression is stored as given, even null. AssignSettings passes null when the
			// "expression" key is missing.
			this.expression = expression;
			this.expressionType = expressionType;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private ConversionExpressionFromExpression(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
			// These key names must match the ones written in GetObjectData, or saved analyses will
			// fail to load.
			expression = info.GetString("Expression");
			expressionType = info.GetValue<ConversionExpressionType>("ConversionExpressionType");
		}

		/// <summary>
		/// Get the expression type for this conversion
		/// </summary>
		public override ConversionExpressionType ExpressionType { get { return expressionType; } }

		/// <summary>
		/// Returns custom expression.
		/// </summary>
		/// <param name="inputType"></param>
		/// <returns></returns>
		public override string GetExpression(DataType inputType)
		{
			return expression;
		}

		/// <summary>
		/// This conversion cannot be used for generating a data history. 
		/// </summary>
        /// <exception cref="NotSupportedException">Always thrown since this type of conversion is not supported.</exception>
		public override DataHistoryBuilder GenerateDataHistory()
		{
			// Any caller that builds a history for a conversion must not reach this type, because
			// this always throws.
			throw ExceptionHelper.NotSupported("This conversion type is only used for tests and should be removed");
		}

		/// <summary>
		/// Does not provide any specific data for the ui.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>No extra ui data.</returns>
		public override JsonBundle GetUiData(DataColumn column)
		{
			return null;
		}

		/// <summary>
		/// Returns the currently defined settings for this conversion.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>The settings bundle.</returns>
		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = new JsonBundle();

			settings["hasSettings"] = true;
			// The column's type is passed only to satisfy the signature. GetExpression ignores it
			// and returns the stored string.
			settings["expression"] = GetExpression(column.DataType);
			// This stores the enum value itself, while AssignSettings reads it back as a string
			// with Enum.TryParse. A bundle that returns the enum unchanged fails that parse and
			// falls back to ReplaceNullValues.
			settings["expressionType"] = ExpressionType;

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
			info.AddValue("Expression", expression);
			info.AddValue("ConversionExpressionType", expressionType);
		}

		/// <summary>
		/// Assigns the settings to this conversion.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		/// <returns>A new conversion.</returns>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			string strExpressionType;
			ConversionExpressionType expressionType;
			// A missing or unparseable "expressionType" does not reject the settings. It falls
			// through to the default below.
			if (!settings.TryGet("expressionType", out strExpressionType) || !Enum.TryParse<ConversionExpressionType>(strExpressionType, out expressionType))
			{
				//Pick an arbitrary type that is considered as being supported by ODS
				expressionType = Data.ConversionExpressions.ConversionExpressionType.ReplaceNullValues;
			}

			// Each call returns a new instance and leaves this one unchanged. A missing expression
			// gives a conversion whose expression is null.
			return new ConversionExpressionFromExpression(settings.GetString("expression", null), expressionType);
		}

		/// <summary>
		/// Validates the given settings.
		/// </summary>
		/// <param name="settings">The settings to verify.</param>
		/// <param name="localizedInvalidReason">If the expression is invalid this parameter returns a localized message.</param>
		/// <returns>False if the given settings are invalid.</returns>
		public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
		{
			// Every bundle is accepted, so AssignSettings has to tolerate any keys being absent.
			localizedInvalidReason = null;
			return true;
		}
	}
}
