using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// Defines a set of parameter values that can be used when refreshing or moving a data on demand data table.
	/// </summary>
	internal sealed class DataOnDemandSettings {
		/// <summary>
		/// Values are kept by key rather than by parameter object: named parameters by name,
		/// procedure parameters by id and name, and filter parameters by column id. Any parameter
		/// object with equal keys finds the same value.
		/// </summary>
		private readonly IDictionary<string, DataOnDemandParameterValue> namedParameters;
		private readonly IDictionary<Pair<string, string>, DataOnDemandParameterValue> procedureParameters;
		private readonly IDictionary<string, DataOnDemandParameterValue> filterParameters;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandSettings"/> class.
		/// </summary>
		public DataOnDemandSettings() {
			namedParameters = new Dictionary<string, DataOnDemandParameterValue>();
			procedureParameters = new Dictionary<Pair<string, string>, DataOnDemandParameterValue>();
			filterParameters = new Dictionary<string, DataOnDemandParameterValue>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandSettings"/> class.
		/// </summary>
		/// <param name="values">
		/// A collction of parameters and parameter values that makes up the initial data on demand settings.
		/// </param>
		public DataOnDemandSettings(IEnumerable<KeyValuePair<DataOnDemandParameter, DataOnDemandParameterValue>> values)
			: this() {
			SetValues(values);
		}

		/// <summary>
		/// Gets a number representing the total number of assigned parameter values.
		/// </summary>
		public int Count {
			get { return namedParameters.Count + procedureParameters.Count + filterParameters.Count; }
		}

		/// <summary>
		/// Gets or sets the assigned value for the specified <paramref name="parameter"/>.
		/// </summary>
		/// <param name="parameter">The parameter to get or set the value for.</param>
		public DataOnDemandParameterValue this[DataOnDemandParameter parameter] {
			set {
				Robustness.ValidateArgumentNotNull("parameter", parameter);
				// Setting a null value removes the entry for that parameter, so a null value is
				// never stored.
				parameter.Accept(new ValueSetterVisitor(this, value));
			}
			get {
				Robustness.ValidateArgumentNotNull("parameter", parameter);
				DataOnDemandParameterValue value;
				if (TryGetValue(parameter, out value)) {
					return value;
				}
				// A missing parameter and a removed one look the same here, because null values
				// are never stored.
				return null;
			}
		}

		/// <summary>
		/// Clears all values for all parameters.
		/// </summary>
		public void Clear() {
			namedParameters.Clear();
			procedureParameters.Clear();
			filterParameters.Clear();
		}

		/// <summary>
		/// Determines if the <see cref="DataOnDemandSettings"/> contains a specified <paramref name="parameter"/>.
		/// </summary>
		/// <param name="parameter">The parameter to check.</param>
		public bool ContainsKey(DataOnDemandParameter parameter) {
			DataOnDemandParameterValue value;
			return TryGetValue(parameter, out value);
		}

		/// <summary>
		/// Sets multiple values for multiple parameters in a single operation.
		/// </summary>
		/// <param name="values">A collection of key-value pairs where the keys contains the
		/// parameters and the values the parameter values to set.</param>
		public void SetValues(IEnumerable<KeyValuePair<DataOnDemandParameter, DataOnDemandParameterValue>> values) {
			Robustness.ValidateArgumentNotNull("values", values);
			foreach (var keyValuePair in values) {
				// Values are applied one by one, so a later pair for the same parameter overwrites
				// an earlier one, and a null value removes it.
				this[keyValuePair.Key] = keyValuePair.Value;
			}
		}

		/// <summary>
		/// Tries to get the value for the specified <paramref name="parameter"/>. If no value is available for the
		/// parameter, the method will return <latex input="false"/> and <paramref name="value"/> will be null.
		/// </summary>
		/// <param name="parameter">The parameter for which to return the value.</param>
		/// <param name="value">The value of the parameter.</param>
		/// <returns>
		///   <c>true</c> if the parameter has been assigned a value and <paramref name="value"/> holds it;
		///   <c>false</c> if the parameter has not been assigned a value and <paramref name="value"/> holds a <c>null</c> reference.
		/// </returns>
		public bool TryGetValue(DataOnDemandParameter parameter, out DataOnDemandParameterValue value) {
			Robustness.ValidateArgumentNotNull("parameter", parameter);
			var visitor = new ValueGetterVisitor(this);
			parameter.Accept(visitor);
			value = visitor.Value;
			return visitor.HasValue;
		}

		private class ConstantValuesGetterVisitor : IDataOnDemandParameterValueVisitor {
			private readonly DataManager dataManager;

			public ConstantValuesGetterVisitor(DataManager dataManager) {
				this.dataManager = dataManager;
			}

			public IList<object> Values { get; private set; }

			public void Visit(DataOnDemandParameterExpressionValue value) {
				var columnExpr = ColumnExpressionParsed.Create(value.Expression, dataManager);
				// Only literal expressions resolve; anything that needs evaluation leaves Values
				// null, which callers treat as unresolved.
				if (columnExpr.IsValid && columnExpr.IsLiteral) {
					Values = new List<object> {columnExpr.GetLiteralValue()};
				}
			}

			public void Visit(DataOnDemandParameterPropertyValue value) {
				DataPropertyContainer container;
				try {
					switch (value.PropertyClass) {
						case DataPropertyClass.Analysis:
							container = dataManager.Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;
							break;
						case DataPropertyClass.Table:
							// An unknown table or column is expected to throw ArgumentException,
							// which is caught below and leaves Values null.
							container = dataManager.Tables[value.TableName].DataPropertyContainer;
							break;
						case DataPropertyClass.Column:
							container = dataManager.Tables[value.TableName].Columns[value.ColumnName].DataPropertyContainer;
							break;
						default:
							throw new EnumNotImplementedException<DataPropertyClass>(value.PropertyClass);
					}
				} catch (ArgumentException) {
					// Unkown data property.
					return;
				}

				DataProperty property;
				if (container.TryGetDataProperty(value.PropertyName, out property)) {
					if (property.IsListValued) {
						// A list-valued property with no value resolves to an empty list rather
						// than null, so it counts as resolved with zero values.
						var enumerable = (System.Collections.IList)property.Value ?? new List<object>();
						Values = enumerable.Cast<object>().ToList();
					} else {
						Values = new List<object> {property.Value};
					}
				}
			}

			/// <summary>
			/// Ranges have no single constant value, so they always stay unresolved.
			/// </summary>
			public void Visit(DataOnDemandParameterValueRange value) {
			}
		}

		private class ValueGetterVisitor : IDataOnDemandParameterVisitor {
			private readonly DataOnDemandSettings settings;
			private DataOnDemandParameterValue value;

			public ValueGetterVisitor(DataOnDemandSettings settings) {
				this.settings = settings;
			}

			public bool HasValue { get; private set; }

			public DataOnDemandParameterValue Value {
				get { return value; }
			}

			public void Visit(DataOnDemandNamedParameter parameter) {
				HasValue = settings.TryGetNamedParameterValue(parameter.ParameterName, out value);
			}

			public void Visit(DataOnDemandProcedureParameter parameter) {
				HasValue = settings.TryGetProcedureParameterValue(parameter.ProcedureId, parameter.ParameterName, out value);
			}

			public void Visit(DataOnDemandFilterParameter parameter) {
				HasValue = settings.TryGetFilterParameterValue(parameter.ColumnId, out value);
			}
		}
		
		private class ValueSetterVisitor : IDataOnDemandParameterVisitor {
			private readonly DataOnDemandSettings settings;
			private readonly DataOnDemandParameterValue value;

			public ValueSetterVisitor(DataOnDemandSettings settings, DataOnDemandParameterValue value) {
				this.settings = settings;
				this.value = value;
			}

			public void Visit(DataOnDemandNamedParameter parameter) {
				settings.SetNamedParameterValue(parameter.ParameterName, value);
			}

			public void Visit(DataOnDemandProcedureParameter parameter) {
				settings.SetProcedureParameterValue(parameter.ProcedureId, parameter.ParameterName, value);
			}

			public void Visit(DataOnDemandFilterParameter parameter) {
				settings.SetFilterParameterValue(parameter.ColumnId, value);
			}
		}

		private class ParameterNamesGetterVisitor : IDataOnDemandParameterVisitor {
			private readonly ISet<string> filterParameters = new HashSet<string>();
			private readonly ISet<string> namedParameters = new HashSet<string>();

			public ISet<string> FilterParameters {
				get { return filterParameters; }
			}

			public ISet<string> NamedParameters {
				get { return namedParameters; }
			}

			public void Visit(DataOnDemandNamedParameter parameter) {
				namedParameters.Add(parameter.ParameterName);
			}

			/// <summary>
			/// Procedure parameters are not counted in either set.
			/// </summary>
			public void Visit(DataOnDemandProcedureParameter parameter) {
			}

			public void Visit(DataOnDemandFilterParameter parameter) {
				filterParameters.Add(parameter.ColumnId);
			}
		}

		[DoNotUseOutsideAssembly]
		internal ISet<string> AssignedFilterParameters {
			get {
				var parameterNames = new ParameterNamesGetterVisitor();
				foreach (var parameter in Parameters) {
					parameter.Accept(parameterNames);
				}
				return parameterNames.FilterParameters;
			}
		}

		[DoNotUseOutsideAssembly]
		internal ISet<string> AssignedNamedParameters {
			get {
				var parameterNames = new ParameterNamesGetterVisitor();
				foreach (var parameter in Parameters) {
					parameter.Accept(parameterNames);
				}
				return parameterNames.NamedParameters;
			}
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<DataOnDemandParameter> Parameters {
			get {
				foreach (var parameter in namedParameters.Keys) {
					// Parameters are rebuilt from stored keys with placeholder details, so only
					// their key fields are meaningful. They are suitable for visitors that read
					// keys, not for reading data types or prompts.
					yield return new DataOnDemandNamedParameter(parameter, null, false, true, false);
				}
				foreach (var parameter in procedureParameters.Keys) {
					yield return new DataOnDemandProcedureParameter(parameter.First, null, parameter.Second, null, false, false);
				}
				foreach (var parameter in filterParameters.Keys) {
					yield return new DataOnDemandFilterParameter(parameter);
				}
			}
		}

		/// <summary>
		/// Gets all values that have been set.
		/// </summary>
		/// <returns>Enumerable of all data on demand parameter values.</returns>
		public IEnumerable<DataOnDemandParameterValue> GetAllValues() {
			// A lazy concatenation of the live dictionaries; changing the settings while
			// enumerating will throw.
			return filterParameters.Values.Concat(namedParameters.Values).Concat(procedureParameters.Values);
		}

		[DoNotUseOutsideAssembly]
		internal void SetNamedParameterValue(string parameterName, DataOnDemandParameterValue value) {
			if (value != null) {
				namedParameters[parameterName] = value;
			} else {
				namedParameters.Remove(parameterName);
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool TryGetNamedParameterValue(string parameterName, out DataOnDemandParameterValue value) {
			return namedParameters.TryGetValue(parameterName, out value);
		}

		[DoNotUseOutsideAssembly]
		internal void SetProcedureParameterValue(string procedureId, string parameterName, DataOnDemandParameterValue value) {
			if (value != null) {
				procedureParameters[new Pair<string, string>(procedureId, parameterName)] = value;
			} else {
				procedureParameters.Remove(new Pair<string, string>(procedureId, parameterName));
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool TryGetProcedureParameterValue(string procedureId, string parameterName, out DataOnDemandParameterValue value) {
			return procedureParameters.TryGetValue(new Pair<string, string>(procedureId, parameterName), out value);
		}

		[DoNotUseOutsideAssembly]
		internal void SetFilterParameterValue(string columnId, DataOnDemandParameterValue value) {
			if (value != null) {
				filterParameters[columnId] = value;
			} else {
				filterParameters.Remove(columnId);
			}
		}

		[DoNotUseOutsideAssembly]
		internal bool TryGetFilterParameterValue(string columnId, out DataOnDemandParameterValue value) {
			return filterParameters.TryGetValue(columnId, out value);
		}

		/// <summary>
		/// Stops at the first name that has no value or whose value cannot be turned into
		/// constants; the result then holds only the names resolved so far. A duplicate name makes
		/// Dictionary.Add throw.
		/// </summary>
		public bool TryGetNamedParameterValues(DataManager dataManager, IEnumerable<string> parameterNames, out Dictionary<string, IList<object>> result) {
			result = new Dictionary<string, IList<object>>();
			foreach (string parameterName in parameterNames) {
				DataOnDemandParameterValue value;
				if (!TryGetNamedParameterValue(parameterName, out value)) {
					return false;
				}

				var constantValues = new ConstantValuesGetterVisitor(dataManager);
				value.Accept(constantValues);
				if (constantValues.Values == null) {
					return false;
				}

				result.Add(parameterName, constantValues.Values);
			}
			return true;
		}
	}
}
