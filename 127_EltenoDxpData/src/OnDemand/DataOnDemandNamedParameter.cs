/*
 * Describes one named parameter of an on-demand data source: its name, whether it accepts several
 * values and whether it is required, on top of the data type and prompt flag kept by the base
 * class. Serialization writes the base fields first and then its own, and a document persisted
 * before version 21.0 is read back with the parameter marked as required.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand
{
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityFieldAdded(21, 0, "IsRequired", typeof(bool))]
	internal sealed class DataOnDemandNamedParameter : DataOnDemandParameter
	{
		private const string IsRequiredXml = "IsRequired";

		private readonly string parameterName;
		private readonly bool allowsMultipleValues;
		private readonly bool isRequired;

		/// <summary>
		/// Callers must pass hasDefinedPrompt themselves: the information link path always passes
		/// isRequired true and hasDefinedPrompt false, while the connector path takes both from the
		/// schema.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataOnDemandNamedParameter(string parameterName, DataType dataType, bool allowsMultipleValues, bool isRequired, bool hasDefinedPrompt)
			: base(dataType, hasDefinedPrompt)
		{
			this.parameterName = parameterName;
			this.allowsMultipleValues = allowsMultipleValues;
			this.isRequired = isRequired;
		}

		private DataOnDemandNamedParameter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			parameterName = info.GetString("ParameterName");
			allowsMultipleValues = info.GetBoolean("AllowsMultipleValues");

			// IsRequired was introduced in 21.0. Set it to true for older documents.
			if (context.GetPersistedVersion(info, typeof(DataOnDemandNamedParameter)).IsLessThan(21, 0))
			{
				isRequired = true;
			}
			else
			{
				isRequired = info.GetBoolean(IsRequiredXml);
			}
		}

		public string ParameterName
		{
			get { return parameterName; }
		}

		public override bool AllowsMultipleValues
		{
			get { return allowsMultipleValues; }
		}

		public override bool AllowsRange
		{
			// Always false: a named parameter never takes a lower and upper bound, only a single
			// value or, when AllowsMultipleValues is set, a list.
			get { return false; }
		}

		public override bool Required
		{
			get { return isRequired; }
		}

		/// <summary>
		/// Calls the visitor's overload for named parameters, so the display-name visitor, for
		/// example, reports just ParameterName.
		/// </summary>
		public override void Accept(IDataOnDemandParameterVisitor visitor)
		{
			visitor.Visit(this);
		}

		#region Serialization

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ParameterName", parameterName);
			info.AddValue("AllowsMultipleValues", allowsMultipleValues);

			// The field is skipped when persisting as a version before 21.0, which matches the
			// reading constructor: it does not look for the field in such data and takes the
			// parameter as required.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(21, 0))
			{
				info.AddValue(IsRequiredXml, isRequired);
			}
		}

		#endregion
	}
}
