using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Methods;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked
{
	/// <summary>
	/// Information about metadata about the validated result of a method that is relevant to external clients.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal sealed class DataMethodInformation
	{
		private enum MethodCategoryEnum
		{
			Aggregation,
			Column,
			Navigation
		}

		private readonly bool isIAggregationMethod;
		private readonly bool usesColumnProperties;
		private readonly ILicensedFeature requiredLicense;
		private readonly string name;
		private readonly MethodCategoryEnum dataMethodCategory;
		private readonly bool isRowBased;
		private readonly string queryOperatorName;
		private readonly IDataPropertiesAccessor mandatoryResultProperties;
		private readonly bool preservesValueSet;
		private readonly DataType resultType;
		private readonly Dictionary<string, string> additionalSettings;
		private IScriptBasedMethod scriptBasedMethod;

		/// <summary>
		/// Constructor for a DataMethodInformation.
		/// Will cache the information that is available in the <paramref name="dataMethod"/>,
		/// information that may be used during DataView Setup.
		/// </summary>
		/// <param name="dataMethod">An iinterface describing the method.</param>
		/// <param name="additionalSettings">Additional settings that may be used during DataView Setup.</param>
		public DataMethodInformation(IDataMethodSignature dataMethod, Dictionary<string, string> additionalSettings = null)
			: this(dataMethod, dataMethod.MandatoryResultProperties, additionalSettings)
		{
		}

		/// <summary>
		/// Constructor for a DataMethodinformation for a column expression where a mandatory result properties are known.
		/// </summary>
		/// <param name="dataMethod">An interface describing the method used in the column expression.</param>
		/// <param name="mandatoryResultProperties">
		/// A container with mandatory result properties as known from the column expression.
		/// Will only be used if <paramref name="dataMethod"/>.MandatoryResultProperties is <c>null</c> or has <see cref="IDataPropertyContainer.PropertyCount"/> == <c>0</c>.
		/// Note that properties may always be overridden by adding local properties to e.g. a chosen expression.
		/// </param>
		/// <param name="additionalSettings">Additional settings that may be used during DataView Setup.</param>
		public DataMethodInformation(IDataMethodSignature dataMethod, IDataPropertiesAccessor mandatoryResultProperties, Dictionary<string, string> additionalSettings = null)
		{
			// Only aggregation and INcfeMethod methods set resultType; other methods keep the
			// default value, which NeedsPropertiesCallback and the comparer still use.
			if (dataMethod is IAggregationMethod aggregationMethod)
			{
				isIAggregationMethod = true;
				resultType = aggregationMethod.ResultType;
			}
			else if (dataMethod is INcfeMethod ncfeMethod)
			{
				resultType = ncfeMethod.ResultType;
			}
			isRowBased = dataMethod.IsRowMethod;
			this.additionalSettings = additionalSettings;
			scriptBasedMethod = dataMethod as IScriptBasedMethod;
			// True only when the method reports at least one used column property; this gates
			// NeedsPropertiesCallback.
			usesColumnProperties = dataMethod is IMetadataUsageProvider metadataProvider && metadataProvider.ColumnPropertiesUsed.Count > 0;
			requiredLicense = dataMethod.RequiredLicensedFeature;
			name = dataMethod.Name;
			dataMethodCategory = Convert(dataMethod.MethodCategory);
			// A failing QueryOperatorName getter is tolerated and stored as an empty string, so
			// construction does not fail on it.
			try
			{
				queryOperatorName = dataMethod.QueryOperatorName;
			}
			catch (Exception)
			{
				queryOperatorName = string.Empty;
			}

			IDataPropertiesAccessor resultProperties = null;
			// The comparer is set on a wrapper or a new container, so the mandatory properties
			// passed in are not written to directly.
			if (dataMethod.CreateOperatorDefinedListComparer)
			{
				IDataPropertyContainer resultPropertyContainer;
				if (mandatoryResultProperties != null)
				{
					resultPropertyContainer = new WrappedPropertyContainer(mandatoryResultProperties);
				}
				else
				{
					resultPropertyContainer = new UnboundPropertyContainer();
				}
				// The comparer is built from resultType, so a method outside both recognised kinds
				// gets one for the default type.
				IComparer comparer = DataComparer.CreateOperatorDefinedListComparer(resultType);
				resultPropertyContainer.SetProperty("Comparer", comparer);
				resultProperties = resultPropertyContainer;
			}
			// Without a comparer, the mandatory properties are still wrapped; with neither,
			// MandatoryResultProperties stays null.
			if (mandatoryResultProperties != null && resultProperties == null)
			{
				resultProperties = new WrappedPropertyContainer(mandatoryResultProperties);
			}
			this.mandatoryResultProperties = resultProperties;
			preservesValueSet = dataMethod.PreservesValueSet;
			AlwaysCache = dataMethod.AlwaysCache;
		}

		/// <summary>
		/// Used only for fixed built-in entries that have no IDataMethodSignature;
		/// scriptBasedMethod stays null and AlwaysCache false.
		/// </summary>
		private DataMethodInformation(
			bool isIAggregationMethod,
			bool usesColumnProperties,
			LicensedFunction requiredLicense,
			string name,
			MethodCategoryEnum dataMethodCategory,
			bool isRowBased,
			string queryOperatorName,
			IDataPropertiesAccessor mandatoryResultProperties,
			bool preservesValueSet,
			DataType resultType,
			Dictionary<string, string> additionalSettings)
		{
			this.isIAggregationMethod = isIAggregationMethod;
			this.usesColumnProperties = usesColumnProperties;
			this.requiredLicense = requiredLicense;
			this.name = name;
			this.dataMethodCategory = dataMethodCategory;
			this.isRowBased = isRowBased;
			this.queryOperatorName = queryOperatorName;
			this.mandatoryResultProperties = mandatoryResultProperties;
			this.preservesValueSet = preservesValueSet;
			this.resultType = resultType;
			this.additionalSettings = additionalSettings;
			AlwaysCache = false;
		}

		/// <summary>
		/// If true, the virtual value function corresponding to this method will be configured
		/// to always cache. This parameter is optional, and will be set to false by default.
		/// </summary>
		public bool AlwaysCache { get; }

		/// <summary>
		/// A PruneHierarchy method with null RequiredLicense.
		/// </summary>
		public static readonly DataMethodInformation PruneHierarchy = CreatePruneHierarchy();

		/// <summary>
		/// qop name of the method
		/// </summary>
		public string QueryOperatorName
		{
			get { return queryOperatorName; }
		}

		/// <summary>
		/// Returns a potentially empty set of additional settings related to this method.
		/// </summary>
		public Dictionary<string, string> AdditionalSettings
		{
			get { return additionalSettings; }
		}

		/// <summary>
		/// The mandatory properties of the validation
		/// </summary>
		public IDataPropertiesAccessor MandatoryResultProperties
		{
			get { return mandatoryResultProperties; }
		}

		/// <summary>
		/// true if iaggregation method
		/// </summary>
		public bool IsIAggregationMethod
		{
			get { return isIAggregationMethod; }
		}

		/// <summary>
		/// Script-specific information only used for internals.
		/// </summary>
		public IScriptBasedMethod ScriptBasedMethod
		{
			get { return scriptBasedMethod; }
		}

		/// <summary>
		/// requiredLicense flag
		/// </summary>
		public ILicensedFeature RequiredLicense
		{
			get { return requiredLicense; }
		}

		/// <summary>
		/// name of the method
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// type of the method
		/// </summary>
		public DataMethodCategory MethodCategory
		{
			get { return Convert(dataMethodCategory); }
		}

		/// <summary>
		/// if the method is rowbased
		/// </summary>
		public bool IsRowBased
		{
			get { return isRowBased; }
		}

		/// <summary>
		/// if the method preserves valueset
		/// </summary>
		public bool PreservesValueSet
		{
			get { return preservesValueSet; }
		}

		/// <summary>
		/// Will check if a virtual value function needs its dependencies and result properties, something we might want to limit.
		/// </summary>
		/// <param name="session">Session asked.</param>
		/// <returns>True if <paramref name="session"/> would need the properties.</returns>
		public bool NeedsPropertiesCallback(CxxSession session)
		{
			// Short-circuits, so the session is asked only when the method uses column properties;
			// the session must not be null in that case.
			return usesColumnProperties && session.IsExternalMethod(QueryOperatorName, resultType.CxxDataType);
		}

		/// <summary>
		/// Converts a MethodCategoryEnum to a DataMethodCategory
		/// </summary>
		private static DataMethodCategory Convert(MethodCategoryEnum methodCategory)
		{
			switch (methodCategory)
			{
				case MethodCategoryEnum.Aggregation:
					return DataMethodCategory.AggregationMethod;
				case MethodCategoryEnum.Column:
					return DataMethodCategory.ColumnMethod;
				case MethodCategoryEnum.Navigation:
					return DataMethodCategory.NavigationMethod;
				default:
					throw new EnumNotImplementedException<MethodCategoryEnum>(methodCategory);
			}
		}

		/// <summary>
		/// Has no query operator name, so NeedsPropertiesCallback would pass null if
		/// usesColumnProperties were set, but here it is false.
		/// </summary>
		private static DataMethodInformation CreatePruneHierarchy()
		{
			return new DataMethodInformation(
				isIAggregationMethod: false,
				usesColumnProperties: false,
				requiredLicense: License.Functions.AlwaysEnabled,
				name: "PruneHierarchy",
				dataMethodCategory: MethodCategoryEnum.Column,
				isRowBased: false,
				queryOperatorName: null,
				mandatoryResultProperties: null,
				preservesValueSet: false,
				resultType: DataType.String,
				additionalSettings: null
				);
		}

		/// <summary>
		/// Converts a DataMethodCategory to the method category enum
		/// </summary>
		private static MethodCategoryEnum Convert(DataMethodCategory category)
		{
			if (category == DataMethodCategory.AggregationMethod)
			{
				return MethodCategoryEnum.Aggregation;
			}
			if (category == DataMethodCategory.ColumnMethod)
			{
				return MethodCategoryEnum.Column;
			}
			if (category == DataMethodCategory.NavigationMethod)
			{
				return MethodCategoryEnum.Navigation;
			}
			// Any category other than the three known ones is rejected when the object is built,
			// so the private enum only ever holds mapped values.
			throw ExceptionHelper.Argument("DataMethodCategory {0} not yet implemented", category);
		}
	}
}
