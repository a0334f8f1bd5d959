using Parameter = Elteno.Dxp.Data.InformationModel.Parameter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.OnDemand
{
	/// <summary>
	/// Holds the three parameter kinds as immutable lists, so an instance never changes after
	/// construction; ordering within each list follows the source that built it.
	/// </summary>
	[Serializable]
	[PersistenceVersion(13, 0)]
	[Immutable]
	internal sealed class DataOnDemandMetadata : ISerializable
	{
		private readonly ImmutableList<DataOnDemandNamedParameter> namedParameters;
		private readonly ImmutableList<DataOnDemandProcedureParameter> procedureParameters;
		private readonly ImmutableList<DataOnDemandFilterParameter> filterParameters;

		private DataOnDemandMetadata(ImmutableList<DataOnDemandNamedParameter> namedParameters, ImmutableList<DataOnDemandProcedureParameter> procedureParameters, ImmutableList<DataOnDemandFilterParameter> filterParameters)
		{
			this.namedParameters = namedParameters;
			this.procedureParameters = procedureParameters;
			this.filterParameters = filterParameters;
		}

		private DataOnDemandMetadata(SerializationInfo info, StreamingContext context)
		{
			var deserializationContext = (DeserializationContext) context.Context;

			// Documents older than 13.0 still carry an information link that this type no longer
			// stores; it is handed to the compatibility fixup instead of being dropped.
			if (deserializationContext.GetPersistedVersion(info, typeof(DataOnDemandMetadata)).MajorVersion < 13)
			{
				// The InformationLink property existed previously and must not be null.
				// If an InformationLink isn't present in the serialized data when deserializing data functions from old wrkx:es,
				// we need to load it from the server if possible, so add it to the compatibility item collection,
				// which will run all fixup delegates after the entire document has been deserialized.
				var informationLink = (InformationLinkElement) info.GetValue("InformationLink", typeof(InformationLinkElement));
				deserializationContext.AddCompatibilityItem(this, "InformationLink", informationLink);
			}

			namedParameters = (ImmutableList<DataOnDemandNamedParameter>) info.GetValue("NamedParameters", typeof(ImmutableList<DataOnDemandNamedParameter>));
			procedureParameters = (ImmutableList<DataOnDemandProcedureParameter>) info.GetValue("ProcedureParameters", typeof(ImmutableList<DataOnDemandProcedureParameter>));
			filterParameters = (ImmutableList<DataOnDemandFilterParameter>) info.GetValue("FilterParameters", typeof(ImmutableList<DataOnDemandFilterParameter>));
		}

		public int ParameterCount
		{
			// Counts every parameter once per kind; a parameter name shared between kinds is
			// counted in each list it appears in.
			get { return NamedParameters.Count + ProcedureParameters.Count + FilterParameters.Count; }
		}

		public IList<DataOnDemandNamedParameter> NamedParameters
		{
			get { return namedParameters; }
		}

		public IList<DataOnDemandProcedureParameter> ProcedureParameters
		{
			get { return procedureParameters; }
		}

		public IList<DataOnDemandFilterParameter> FilterParameters
		{
			get { return filterParameters; }
		}

		/// <summary>
		/// Yields named, then procedure, then filter parameters, and validation errors follow this
		/// same order.
		/// </summary>
		public IEnumerable<DataOnDemandParameter> Parameters
		{
			get
			{
				foreach (var parameter in NamedParameters)
				{
					yield return parameter;
				}

				foreach (var parameter in ProcedureParameters)
				{
					yield return parameter;
				}

				foreach (var parameter in FilterParameters)
				{
					yield return parameter;
				}
			}
		}

		/// <summary>
		/// Loads the information link with the given id from the server.
		/// </summary>
		/// <param name="serviceProvider">The service provider used to reach the server.</param>
		/// <param name="informationLinkId">The id of the information link to load.</param>
		/// <exception cref="ImportException">if the information link could not be loaded from the server.</exception>
		/// <returns>An InformationLinkElement instance created from the loaded information link.</returns>
		public static InformationLinkElement LoadInformationLink(IServiceProvider serviceProvider, Guid informationLinkId)
		{
			return new InformationLinkElement(GetJobSpec(serviceProvider, informationLinkId));
		}

		/// <summary>
		/// Creates a DataOnDemandMetadata instance from a given information link.
		/// </summary>
		/// <param name="informationLink">The information link to use.</param>
		/// <returns>A DataOnDemandMetadata instance with parameters for every parameter and every promptable filtering column in the information link.</returns>
		/// <exception cref="ImportException">if the information link has not been loaded.</exception>
		public static DataOnDemandMetadata CreateFromInformationLink(InformationLinkElement informationLink)
		{
			// A null element cache means the link was never loaded, so there is nothing to build
			// parameters from.
			if (informationLink.CachedElements == null)
			{
				var e = new ImportException("The referenced information link (" + informationLink.Id + ") could not be loaded from the server.");
				e.SetUserMessage(Resources.Trail_InformationLink_FailedToLoad, true);
				throw e;
			}

			var namedParametersBuilder = new ImmutableListBuilder<DataOnDemandNamedParameter>();

			foreach (var parameter in informationLink.NamedParameterDefinitions.Values)
			{
				namedParametersBuilder.Add(CreateInformationLinkNamedParameter(parameter));
			}

			var procedureParametersBuilder = new ImmutableListBuilder<DataOnDemandProcedureParameter>();
			var filterParametersBuilder = new ImmutableListBuilder<DataOnDemandFilterParameter>();

			// Only promptable procedure parameters and columns of a supported type become
			// parameters; every other element is ignored.
			foreach (var element in informationLink.CachedElements.Values)
			{
				var procedure = element as ProcedureElement;
				var column = element as ColumnElement;

				if (procedure != null)
				{
					foreach (var parameter in procedure.Parameters)
					{
						if (parameter.IsPromptable)
						{
							procedureParametersBuilder.Add(CreateInformationLinkProcedureParameter(procedure, parameter));
						}
					}
				}
				else if ((column != null) && SupportedFilterDataType(column.DataType))
				{
					// A column without a prompt setting is treated as not mandatory.
					filterParametersBuilder.Add(CreateInformationLinkFilterParameter(column, informationLink.GetPromptSettingMandatory(column.Id) ?? false));
				}
			}

			return new DataOnDemandMetadata(namedParametersBuilder.Build(), procedureParametersBuilder.Build(), filterParametersBuilder.Build());
		}
		
		/// <summary>
		/// Creates a DataOnDemandMetadata instance from a given connector schema.
		/// </summary>
		/// <param name="schema">A <see cref="DataTableSchema"/> with parameters and columns.</param>
		/// <returns>A DataOnDemandMetadata instance with parameters for every parameter and every promptable filtering columns in the given <see cref="DataTableSchema"/></returns>
		public static DataOnDemandMetadata CreateFromConnector(DataTableSchema schema)
		{
			// Connector schemas define no procedures, so the procedure list is always empty here.
			var namedParametersBuilder = new ImmutableListBuilder<DataOnDemandNamedParameter>();
			ImmutableListBuilder<DataOnDemandProcedureParameter> procedureParametersBuilder = new ImmutableListBuilder<DataOnDemandProcedureParameter>();
			ImmutableListBuilder<DataOnDemandFilterParameter> filterParametersBuilder = new ImmutableListBuilder<DataOnDemandFilterParameter>();
			foreach (DataColumnSchema column in schema.Columns)
			{
				if (column.SupportsOnDemandFilter)
				{
					// Filter parameters from a connector are never required; they get a defined
					// prompt only when a WHERE-type prompt matches the column name.
					DataOnDemandFilterParameter filterParameter = new DataOnDemandFilterParameter(
					                                                                              new DataColumnSignature(column.DisplayName, column.Name, column.Name, DataType.ToDataType(column.ValueType)), false, schema.PromptDefinitions.Any(p => p.Name == column.Name && p.IsWhereParameterType));
					filterParametersBuilder.Add(filterParameter);
				}
			}

			foreach (DataTableNamedParameter parameter in schema.NamedParameters)
			{
				// A prompt only counts when its name matches and it is of the named-parameter
				// type, so a WHERE prompt with the same name does not qualify.
				bool hasDefinedPrompt = schema.PromptDefinitions.Any(p => p.Name == parameter.Name && p.IsNamedParameterType);
				var namedParameter = new DataOnDemandNamedParameter(parameter.Name, DataType.ToDataType(parameter.ValueType), parameter.AllowsMultipleValues, parameter.IsRequired, hasDefinedPrompt);
				namedParametersBuilder.Add(namedParameter);
			}

			return new DataOnDemandMetadata(namedParametersBuilder.Build(), procedureParametersBuilder.Build(), filterParametersBuilder.Build());
		}

		/// <summary>
		/// Finds and returns a <see cref="DataOnDemandNamedParameter"/> with a given parameter name.
		/// </summary>
		/// <param name="parameterName">The name of the parameter to find.</param>
		/// <returns>A DataOnDemandNamedParameter if one with a matching parameterName was found, or null.</returns>
		public DataOnDemandNamedParameter FindNamedParameter(string parameterName)
		{
			// Returns the first match; with duplicate names, later entries are never found.
			foreach (var parameter in NamedParameters)
			{
				if (parameter.ParameterName == parameterName)
				{
					return parameter;
				}
			}

			return null;
		}
		/// <summary>
		/// Finds and returns a <see cref="DataOnDemandProcedureParameter"/> with a given parameter name contained in a procedure with a specified id.
		/// </summary>
		/// <param name="procedureId">The id of the procedure containing the parameter.</param>
		/// <param name="parameterName">The name of the parameter to find.</param>
		/// <returns>A DataOnDemandProcedureParameter if one with a matching parameterName was found, or null.</returns>
		public DataOnDemandProcedureParameter FindProcedureParameter(string procedureId, string parameterName)
		{
			foreach (var parameter in ProcedureParameters)
			{
				if (parameter.ProcedureId == procedureId && parameter.ParameterName == parameterName)
				{
					return parameter;
				}
			}

			return null;
		}
		/// <summary>
		/// Finds and returns a <see cref="DataOnDemandFilterParameter"/> with a given column id.
		/// </summary>
		/// <param name="columnId">The Id of the column to find.</param>
		/// <returns>A DataOnDemandFilterParameter if one with a matching columnId was found, or null.</returns>
		public DataOnDemandFilterParameter FindFilterParameter(string columnId)
		{
			foreach (var parameter in FilterParameters)
			{
				if (parameter.ColumnId == columnId)
				{
					return parameter;
				}
			}

			return null;
		}

		/// <summary>
		/// Validates a <see cref="DataOnDemandSettings"/> collection based on a <see cref="DataOnDemandMetadata"/> instance.
		/// </summary>
		/// <remarks>
		/// All <see cref="DataTable"/>s referenced in a <see cref="DataOnDemandParameterExpressionValue"/> are checked to 
		/// see if they are available in the provided DataManager instance.
		/// All properties referenced in a <see cref="DataOnDemandParameterPropertyValue"/> are checked to see if they are
		/// available in the provided DataManager instance.
		/// </remarks>
		/// <param name="settings">The <see cref="DataOnDemandSettings"/> instance to validate.</param>
		/// <param name="dataManager">The <see cref="DataManager"/> with <see cref="DataTable"/>s to use when validating the settings.</param>
		/// <returns>A list with error messages describing invalid properties and expressions; the list is empty if no errors were found in the <see cref="DataOnDemandSettings"/>.</returns>
		public IList<string> ValidateSettings(DataOnDemandSettings settings, DataManager dataManager)
		{
			// A single visitor is reused for every parameter, and its error list accumulates
			// across all of them.
			var validateVisitor = new ValidateValueVisitor(dataManager);

			foreach (var parameter in Parameters)
			{
				DataOnDemandParameterValue parameterValue;
				// Parameters that have no configured value are skipped, so a missing required
				// value is not reported here.
				if (settings.TryGetValue(parameter, out parameterValue))
				{
					// Must be set before Accept so the error messages carry this parameter's
					// display name.
					validateVisitor.Parameter = parameter;

					parameterValue.Accept(validateVisitor);
				}
			}

			return validateVisitor.ErrorMessages;
		}
		#region Serialization

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("NamedParameters", namedParameters);
			info.AddValue("ProcedureParameters", procedureParameters);
			info.AddValue("FilterParameters", filterParameters);
		}

		#endregion

		private static JobSpec GetJobSpec(IServiceProvider serviceProvider, Guid informationLinkId)
		{
			var connectivityService = serviceProvider.GetService<ConnectivityService>();
			var informationModelManager = serviceProvider.GetService<InternalInformationModelManager>();

			// Offline, or without the manager service, this fails straight away instead of trying
			// the server.
			if (!connectivityService.IsOnline || (informationModelManager == null))
			{
				var exception = new ImportException("The referenced information link (" + informationLinkId + ") could not be loaded from the server.");
				exception.SetUserMessage(Resources.Trail_InformationLink_FailedToLoad, true);
				throw exception;
			}

			try
			{
				return informationModelManager.GetJobSpecForId(informationLinkId);
			}
			catch (InformationModelException exception)
			{
				// Wraps the server failure so callers only need to handle ImportException.
				var internalException = new ImportException("The referenced information link (" + informationLinkId + ") could not be loaded from the server.", exception);
				internalException.SetUserMessage(Resources.Trail_InformationLink_FailedToLoad, true);
				throw internalException;
			}
		}

		private static bool SupportedFilterDataType(ColumnElementDataType dataType)
		{
			// Blob, Clob and Boolean columns cannot be filtered on demand; every other type can.
			return ((dataType != ColumnElementDataType.Blob) && (dataType != ColumnElementDataType.Clob) && (dataType != ColumnElementDataType.Boolean));
		}

		private static DataOnDemandNamedParameter CreateInformationLinkNamedParameter(Parameter parameter)
		{
			// Named parameters from an information link are always required and never have a
			// defined prompt.
			return new DataOnDemandNamedParameter(parameter.ParameterId, DataTypes.ToDataType(parameter.DataType), parameter.AllowsMultipleValues,
			                                      true, false);
		}

		private static DataOnDemandProcedureParameter CreateInformationLinkProcedureParameter(ProcedureElement procedure, Parameter parameter)
		{
			return new DataOnDemandProcedureParameter(GuidConverter.Convert(procedure.Id), procedure.Name, parameter.ParameterId, DataTypes.ToDataType(parameter.DataType), parameter.AllowsMultipleValues, false);
		}

		private static DataOnDemandFilterParameter CreateInformationLinkFilterParameter(ColumnElement column, bool required)
		{
			return new DataOnDemandFilterParameter(new DataColumnSignature(column), required, false);
		}

		private class ValidateValueVisitor : IDataOnDemandParameterValueVisitor
		{
			private readonly DataManager dataManager;
			private readonly ParameterDisplayNameVisitor parameterDisplayNameVisitor;

			public ValidateValueVisitor(DataManager dataManager)
			{
				this.dataManager = dataManager;
				this.parameterDisplayNameVisitor = new ParameterDisplayNameVisitor();
				ErrorMessages = new List<string>();
			}

			/// <summary>
			/// Write-only: setting it only updates the display name used by later errors.
			/// </summary>
			public DataOnDemandParameter Parameter
			{
				set { value.Accept(parameterDisplayNameVisitor); }
			}

			public IList<string> ErrorMessages { get; private set; }

			private string ParameterDisplayName
			{
				get { return parameterDisplayNameVisitor.DisplayName; }
			}

			public void Visit(DataOnDemandParameterExpressionValue value)
			{
				ColumnExpressionParsed expression = ColumnExpressionParsed.Create(value.Expression, dataManager);
				if (expression.IsValid)
				{
					DataTable qualificationTable = null;

					foreach (var tableName in expression.TableNames)
					{
						// A second table name means the expression spans several tables; each
						// extra one adds another error.
						if (qualificationTable != null)
						{
							AddError(Resources.DataOnDemand_ParameterTooManyTables, ParameterDisplayName);
						}
						// A failed lookup sets qualificationTable to null, so an unknown last
						// table skips the type check below.
						if (!dataManager.Tables.TryGetValue(tableName, out qualificationTable))
						{
							AddError(Resources.DataOnDemand_ParameterNoSuchTable, ParameterDisplayName, tableName);
						}
					}

					if (qualificationTable != null)
					{
						try
						{
							// Type checking only runs against the one resolved table; a thrown
							// type error is reported, not rethrown.
							expression.QualifyNames(qualificationTable.Name).CreateTypecheckedExpression(new QualifiedTypeCheckContext(qualificationTable, null), qualificationTable.Name);
						}
						catch (ExpressionTypeException e)
						{
							AddError(Resources.DataOnDemand_ParameterInvalidExpression, ParameterDisplayName, e.GetUserMessageOrMessage());
						}
					}
				}
				else
				{
					AddError(Resources.DataOnDemand_ParameterInvalidExpression, ParameterDisplayName, expression.ErrorDisplayMessage);
				}
			}

			public void Visit(DataOnDemandParameterPropertyValue value)
			{
				DataProperty property;

				if (!dataManager.Properties.TryGetProperty(value.PropertyClass, value.PropertyName, out property))
				{
					AddError(Resources.DataOnDemand_ParameterNoSuchProperty, ParameterDisplayName, value.PropertyName);
				}

				// Document properties need no table; table and column properties also need their
				// table to exist.
				if (value.PropertyClass != DataPropertyClass.Document)
				{
					DataTable table;

					if (!dataManager.Tables.TryGetValue(value.TableName, out table))
					{
						AddError(Resources.DataOnDemand_ParameterNoSuchTable, ParameterDisplayName, value.TableName);
						// Without the table, the column cannot be checked, so checking stops here.
						return;
					}

					if ((value.PropertyClass == DataPropertyClass.Column) && (!table.Columns.Contains(value.ColumnName)))
					{
						AddError(Resources.DataOnDemand_ParameterNoSuchColumn, ParameterDisplayName, table.Name, value.ColumnName);
					}
				}
			}

			public void Visit(DataOnDemandParameterValueRange value)
			{
				// Either bound may be null, for an open-ended range; each present bound is
				// validated as its own value.
				if (value.LowerBound != null)
				{
					value.LowerBound.Accept(this);
				}

				if (value.UpperBound != null)
				{
					value.UpperBound.Accept(this);
				}
			}

			private void AddError(string message, params object[] args)
			{
				ErrorMessages.Add(Localization.Format(message, args));
			}
		}

		private class ParameterDisplayNameVisitor : IDataOnDemandParameterVisitor
		{
			public string DisplayName { get; private set; }

			public void Visit(DataOnDemandNamedParameter parameter)
			{
				DisplayName = parameter.ParameterName;
			}

			public void Visit(DataOnDemandProcedureParameter parameter)
			{
				// Qualified with the procedure name, since parameter names may repeat across
				// procedures.
				DisplayName = parameter.ProcedureName + "." + parameter.ParameterName;
			}

			public void Visit(DataOnDemandFilterParameter parameter)
			{
				DisplayName = parameter.ColumnName;
			}
		}
	}
}
