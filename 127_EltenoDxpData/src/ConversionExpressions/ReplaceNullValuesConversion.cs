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
	/// A conversion to replace any null values that occur in numeric columns when using Cmd functions.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal abstract class ReplaceNullValuesConversion : ConversionExpression
	{
		/// <summary>
		/// Subclasses expose a constant ConversionTypeId that this property returns.
		/// </summary>
		public abstract string ConversionType { get; }

		protected abstract string LocalizedReplacementMethod { get; }

		protected ReplaceNullValuesConversion()
			: base()
		{
		}

		protected ReplaceNullValuesConversion(SerializationInfo info, StreamingContext context)
		   : base(info, context)
		{
		}

		/// <summary>
		///  The type of the conversion.
		/// </summary>
		public override ConversionExpressionType ExpressionType
		{
			get { return ConversionExpressionType.ReplaceNullValues; }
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
		/// generates a suitable data history.
		/// </summary>
		/// <returns>A data history.</returns>
		public sealed override DataHistoryBuilder GenerateDataHistory()
		{
			// The history detail is the localized name of the replacement method that the subclass
			// supplies.
			return DataHistoryBuilder.Create(Resources.DataTableHistory_ReplaceNullWith, this.LocalizedReplacementMethod);
		}
	}
}
