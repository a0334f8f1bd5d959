using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Import
{
	/// <summary> A parameter used for a specific information link. Represents an instance of a Elteno.Dxp.Data.InformationModel.Parameter. </summary>
	/// <seealso cref="Elteno.Dxp.Data.InformationModel.Parameter"/>
	[PersistenceVersion(6, 0)]
	[ApiVersion("2.0")]
	[Serializable]
	public sealed class InformationLinkParameter : ISerializable
	{
		private Guid elementIdentifier;
		private string parameterId;
		private ExternalDataType dataType;
		private string expression;
		private object[] values;
		private IList<InformationLinkParameter> parameters;

		[DoNotUseOutsideAssembly]
		internal const string ExpressionAnd = "and";
		[DoNotUseOutsideAssembly]
		internal const string ExpressionOr = "or";

		private InformationLinkParameter()
		{
		}

		/// <summary> Creates a new filter parameter. </summary>
		/// <param name="elementId"> Id of element that should be operated on by the filter. </param>
		/// <param name="expression"> Keyword meaning of what to do with these parameters (e.g. "equals", "between").
		/// 							FilterExpression strings are defined according to Elteno.Dxp.Data.InformationModel.Query.Criteria.FilterExpression. </param>
		/// <param name="values"> Values to filter with. </param>
		/// <returns> Returns a filter parameter. </returns>
		[ApiVersion("2.0")]
		[Obsolete("Use the overload with a Guid elementId instead.")]
		public static InformationLinkParameter CreateFilterParameter(string elementId, string expression, object[] values)
		{
			return CreateFilterParameter(GuidConverter.Convert(elementId), expression, values);
		}

		/// <summary> Creates a new filter parameter. </summary>
		/// <param name="elementId"> Id of element that should be operated on by the filter. </param>
		/// <param name="expression"> Keyword meaning of what to do with these parameters (e.g. "equals", "between").
		/// 							FilterExpression strings are defined according to Elteno.Dxp.Data.InformationModel.Query.Criteria.FilterExpression. </param>
		/// <param name="values"> Values to filter with. </param>
		/// <param name="dataType"> Data type of values to filter. Acceptable values are: String, Integer, Real, Boolean, Date, CurrencyReal, and Time. </param>
		/// <returns> Returns a filter parameter. </returns>
		[ApiVersion("2.0")]
		[Obsolete("Use the overload with a Guid elementId instead.")]
		public static InformationLinkParameter CreateFilterParameter(string elementId, string expression, object[] values, string dataType)
		{
			return CreateFilterParameter(GuidConverter.Convert(elementId), expression, values, DataTypes.ConvertToDataSourceDataType(dataType));
		}

		/// <summary> Creates a new filter parameter. </summary>
		/// <param name="elementId"> Id of element that should be operated on by the filter. </param>
		/// <param name="expression"> Keyword meaning of what to do with these parameters (e.g. "equals", "between").
		/// 							FilterExpression strings are defined according to Elteno.Dxp.Data.InformationModel.Query.Criteria.FilterExpression. </param>
		/// <param name="values"> Values to filter with. </param>
		/// <returns> Returns a filter parameter. </returns>
		[ApiVersion("3.1.0")]
		public static InformationLinkParameter CreateFilterParameter(Guid elementId, string expression, object[] values)
		{
			return CreateFilterParameter(elementId, expression, values, GetDataTypeFromValueType(values));
		}

		/// <summary> Creates a new filter parameter. </summary>
		/// <param name="elementId"> Id of element that should be operated on by the filter. </param>
		/// <param name="expression"> Keyword meaning of what to do with these parameters (e.g. "equals", "between").
		/// 							FilterExpression strings are defined according to Elteno.Dxp.Data.InformationModel.Query.Criteria.FilterExpression. </param>
		/// <param name="values"> Values to filter with. </param>
		/// <param name="dataType"> Data type of values to filter. Acceptable values are: String, Integer, Real, Boolean, Date, CurrencyReal, and Time. </param>
		/// <returns> Returns a filter parameter. </returns>
		[ApiVersion("3.1.0")]
		public static InformationLinkParameter CreateFilterParameter(Guid elementId, string expression, object[] values, ExternalDataType dataType)
		{
			InformationLinkParameter parameter = new InformationLinkParameter();
			parameter.elementIdentifier = elementId;
			parameter.expression = expression;
			parameter.values = values;
			parameter.dataType = dataType;
			// Only the first value's runtime type is checked against the representation type of
			// dataType, so later values are not validated. A null first value throws a
			// NullReferenceException here.
			if (values != null && values.Length > 0 &&
				DataTypes.ToDataType(dataType).RepresentationType != values[0].GetType())
			{
				throw new ArgumentException("invalid value type: " + values[0].GetType());
			}
			
			return parameter;
		}

		/// <summary> Create a new named parameter.</summary>
		/// <param name="parameterName"> Parameter name as defined in the Information Designer. </param>
		/// <param name="values"> Values governing the parameter. </param>
		/// <returns> Returns a named parameter. </returns>
		[ApiVersion("2.2.0")]
		public static InformationLinkParameter CreateNamedParameter(string parameterName, object[] values)
		{
			return CreateNamedParameter(parameterName, values, GetDataTypeFromValueType(values));
		}

		internal static InformationLinkParameter CreateNamedParameter(string parameterName, object[] values, ExternalDataType dataType)
		{
			return new InformationLinkParameter { parameterId = parameterName, values = values, dataType = dataType };
		}

		/// <summary> Create a new referenced parameter.</summary>
		/// <param name="elementId"> Element containing the parameter </param>
		/// <param name="parameterId"> Parameter id  </param>
		/// <param name="values"> Instance values governing the non-filter parameter. </param>
		/// <returns> Returns a referenced parameter. </returns>
		[ApiVersion("2.0")]
		[Obsolete("Use the overload with a Guid elementId instead.")]
		public static InformationLinkParameter CreateReferencedParameter(string elementId, string parameterId, object[] values)
		{
			return CreateReferencedParameter(GuidConverter.Convert(elementId), parameterId, values);
		}

        /// <summary> Create a new referenced parameter.</summary>
        /// <param name="elementId"> Element containing the parameter </param>
        /// <param name="parameterId"> Parameter id  </param>
        /// <param name="values"> Instance values governing the non-filter parameter. </param>
        /// <returns> Returns a referenced parameter. </returns>
        [ApiVersion("3.1.0")]
		public static InformationLinkParameter CreateReferencedParameter(Guid elementId, string parameterId, object[] values)
		{
			return CreateReferencedParameter(elementId, parameterId, values, GetDataTypeFromValueType(values));
		}

		internal static InformationLinkParameter CreateReferencedParameter(Guid elementId, string parameterId, object[] values, ExternalDataType dataType)
		{
			return new InformationLinkParameter { elementIdentifier = elementId, parameterId = parameterId, values = values, dataType = dataType };
		}

		[DoNotUseOutsideAssembly]
		internal static InformationLinkParameter CreateCompositeParameter(string expression, IList<InformationLinkParameter> parameters)
		{
			return new InformationLinkParameter { expression = expression, parameters = parameters };
		}

		/// <summary> Gets the element id. </summary>
		/// <value> The element id. </value>
		[ApiVersion("2.0")]
		[Obsolete("Use ElementIdentifier instead.")]
		public string ElementId
		{
			[ApiVersion("2.0")]
			get
			{
				return GuidConverter.Convert(elementIdentifier);
			}
		}

		/// <summary>
		/// Gets the element identifier.
		/// </summary>
		/// <value>
		/// The element identifier.
		/// </value>
		public Guid ElementIdentifier
		{
			[ApiVersion("3.1.0")]
			get { return elementIdentifier; }
		}

		/// <summary> Gets the parameter id. </summary>
		/// <value> The parameter id. </value>
		[ApiVersion("2.0")]
		public string ParameterId
		{
			[ApiVersion("2.0")]
			get
			{
				return parameterId;
			}
		}

		/// <summary> Gets the data type. </summary>
		/// <value> The data type. </value>
		[ApiVersion("2.0")]
		[Obsolete("Use DataSourceDataType instead")]
		public string DataType
		{
			[ApiVersion("2.0")]
			get
			{
				return DataTypes.Convert(dataType);
			}
		}

		/// <summary>
		/// Gets the data type.
		/// </summary>
		/// <value>
		/// The data type.
		/// </value>
		public ExternalDataType ExternalDataType
		{
			[ApiVersion("3.1.0")]
			get { return dataType; }
		}

		/// <summary> Gets the filter expression. </summary>
		/// <value> The filter expression. </value>
		[ApiVersion("2.0")]
		public string Expression
		{
			[ApiVersion("2.0")]
			get
			{
				return expression;
			}
		}

		/// <summary> Gets the values. </summary>
		/// <value> The values. </value>
		[ApiVersion("2.0")]
		public object[] Values
		{
			[ApiVersion("2.0")]
			get
			{
				return values;
			}
		}

		[DoNotUseOutsideAssembly]
		internal IList<InformationLinkParameter> Parameters
		{
			get { return parameters; }
		}

		/// <summary>
		/// With no values the type is String. Otherwise it is taken from the first value's runtime
		/// type, and an unknown type is rejected.
		/// </summary>
		private static ExternalDataType GetDataTypeFromValueType(object[] values)
		{
			if (values == null || values.Length == 0)
				return ExternalDataType.String;
			ExternalDataType dataType = DataTypes.ToDataTypeName(values[0].GetType());
			if (dataType == ExternalDataType.Undefined)
			{
				throw new ArgumentException("invalid value type: " + values[0].GetType());
			}
			return dataType;
		}

		[DoNotUseOutsideAssembly]
		internal Parameter ToParameter()
		{
			Parameter inner = new Parameter();
			inner.DataType = dataType;

			// An empty Guid means no element, so ElementId is left unset.
			if (elementIdentifier != Guid.Empty)
				inner.ElementId = elementIdentifier;

			if (expression != null)
				inner.Expression = expression;

			if (parameterId != null)
				inner.ParameterId = parameterId;

			if (values != null)
				inner.Values = values;

			if (parameters != null)
			{
				inner.Parameters = new List<Parameter>();
				foreach (InformationLinkParameter parameter in parameters)
				{
					inner.Parameters.Add(parameter.ToParameter());
				}
			}

			return inner;
		}

		[DoNotUseOutsideAssembly]
		internal InformationLinkParameter(Parameter parameter)
		{
			this.dataType = parameter.DataType;
			this.elementIdentifier = parameter.ElementId;
			this.expression = parameter.Expression;
			this.parameterId = parameter.ParameterId;
			this.values = parameter.Values;
			if (parameter.Parameters != null)
			{
				parameters = new List<InformationLinkParameter>();
				foreach (Parameter subParameter in parameter.Parameters)
				{
					parameters.Add(new InformationLinkParameter(subParameter));
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal static List<Parameter> ToParameters(IEnumerable<InformationLinkParameter> parameters)
		{
			if (parameters == null)
				return null;

			List<Parameter> result = new List<Parameter>();
			foreach (InformationLinkParameter informationLinkParameter in parameters)
			{
				result.Add(informationLinkParameter.ToParameter());
			}

			return result;
		}

		[DoNotUseOutsideAssembly]
		internal static IList<InformationLinkParameter> ToInformationLinkParameters(IList<Parameter> parameters)
		{
			if (parameters == null)
				return null;

			List<InformationLinkParameter> result = new List<InformationLinkParameter>();
			foreach (Parameter parameter in parameters)
			{
				result.Add(new InformationLinkParameter(parameter));
			}

			return result;
		}

		/// <summary>
		/// Reads back the keys written by GetObjectData. The names, including the mixed casing of
		/// "elementId" and "expression", must stay as they are for stored data to keep loading.
		/// </summary>
		private InformationLinkParameter(SerializationInfo info, StreamingContext context)
		{
			dataType = (ExternalDataType)info.GetValue("DataType", typeof(ExternalDataType));
			elementIdentifier = (Guid)info.GetValue("elementId", typeof(Guid));
			parameterId = info.GetString("ParameterId");
			expression = info.GetString("expression");
			values = (object[])info.GetValue("Values", typeof(object[]));
			parameters = (IList<InformationLinkParameter>)info.GetValue("Parameters", typeof(IList<InformationLinkParameter>));
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("elementId", elementIdentifier);
			info.AddValue("ParameterId", parameterId);
			info.AddValue("DataType", dataType);
			info.AddValue("expression", expression);
			info.AddValue("Values", values);
			info.AddValue("Parameters", parameters);
		}
	}
}
