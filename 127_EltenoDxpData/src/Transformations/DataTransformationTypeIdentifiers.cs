/*
 * Builds data transformations and names the built-in ones. Four internal factories create a
 * transformation instance and stamp it with the factory's TypeIdentifier, so each new instance
 * reports the identifier it was made under. DataTransformationTypeIdentifiers holds static
 * identifiers for built-in transformations. Each identifier pairs an internal name string with a
 * localized display name and description from resources. The factories hand their identifier and
 * license requirements to the DataTransformationFactory base, which is not shown here.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
	#region Factories

	/// <summary>
	/// Factory for ChangeDataTypeTransformation. It is excluded from use outside the assembly, like
	/// the other three factories.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ChangeDataTypeTransformationFactory : DataTransformationFactory<ChangeDataTypeTransformation>
	{
		/// <summary>
		/// The params array can be empty. It is passed to the base unchanged, along with the
		/// identifier.
		/// </summary>
		public ChangeDataTypeTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		/// <summary>
		/// Called on the factory to get a new, blank transformation of the factory's type.
		/// </summary>
		internal override DataTransformation Create()
		{
			// TypeId is copied from the factory. Without it the new transformation would carry no
			// identifier, and an editor would have to find it by looking up the runtime type in
			// the registry.
			return new ChangeDataTypeTransformation { TypeId = TypeId };
		}
	}

	/// <summary>
	/// Factory for ChangeNameTransformation. It has the same shape as the data type factory above.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ChangeNameTransformationFactory : DataTransformationFactory<ChangeNameTransformation>
	{
		/// <summary>
		/// Forwards the identifier and any number of license requirements to the base, unchanged.
		/// </summary>
		public ChangeNameTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		/// <summary>
		/// Returns a new ChangeNameTransformation rather than reusing an instance. Each call gives
		/// a separate object.
		/// </summary>
		internal override DataTransformation Create()
		{
			// Stamps the factory's TypeId so the instance can be matched back to this identifier.
			return new ChangeNameTransformation { TypeId = TypeId };
		}
	}

	/// <summary>
	/// Factory for NormalizationTransformation. It follows the same pattern as the two factories
	/// above.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class NormalizationTransformationFactory : DataTransformationFactory<NormalizationTransformation>
	{
		/// <summary>
		/// Forwards the identifier and license list to the base unchanged.
		/// </summary>
		public NormalizationTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		/// <summary>
		/// Creates a fresh NormalizationTransformation on each call.
		/// </summary>
		internal override DataTransformation Create()
		{
			// Stamps the factory's TypeId onto the new instance.
			return new NormalizationTransformation { TypeId = TypeId };
		}
	}

	/// <summary>
	/// Generic factory for any transformation type with a parameterless constructor. The new()
	/// constraint is what lets Create build T without a type-specific subclass.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ApiTransformationFactory<T> : DataTransformationFactory<T> where T : DataTransformation, new()
	{
		/// <summary>
		/// Takes exactly one license, not a params list. It passes false as an extra base argument,
		/// which the three factories above do not do.
		/// </summary>
		public ApiTransformationFactory(TypeIdentifier typeId, LicensedFunction requiredLicense)
			: base(typeId, false, requiredLicense)
		{
		}

		/// <summary>
		/// Builds T through its parameterless constructor.
		/// </summary>
		internal override DataTransformation Create()
		{
			// Same stamping as the other factories, so a generic-built instance also carries its
			// identifier.
			return new T { TypeId = TypeId };
		}
	}

	#endregion

	/// <summary>
	/// Defines the identifiers for data transformations.
	/// </summary>
	[ApiVersion("2.1.0")]
	public abstract class DataTransformationTypeIdentifiers : TypeIdentifiers
	{
		/// <summary>
		/// With the class abstract and this constructor internal, no code outside the assembly can
		/// derive from or create the type. It serves only as a holder for the static identifiers.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal DataTransformationTypeIdentifiers()
		{
		}

		/// <summary>
		/// The identifier for the Unpivot transformation.
		/// </summary>
		[ApiVersion("2.1.0")]
		public static readonly TypeIdentifier UnpivotDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.UnpivotDataTransformation",
			Resources.Transformations_Unpivot_DisplayName,
			Resources.Transformations_Unpivot_Description);

		/// <summary>
		/// The identifier for the Pivot transformation.
		/// </summary>
		[ApiVersion("2.1.0")]
		public static readonly TypeIdentifier PivotDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.PivotDataTransformation",
			Resources.Transformations_Pivot_DisplayName,
			Resources.Transformations_Pivot_Description);

		/// <summary>
		/// The identifier for the Exclude Columns transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier ExcludeColumnsDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.ExcludeColumnsDataTransformation",
			Resources.Transformations_ExcludeColumns_DisplayName,
			Resources.Transformations_ExcludeColumns_Description);

		/// <summary>
		/// The identifier for the Expression transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier ExpressionTransformation = CreateEltenoTypeIdentifier(
			"Elteno.ExpressionDataTransformation",
			Resources.Transformations_Expression_DisplayName,
			Resources.Transformations_Expression_Description);

		/// <summary>
		/// The identifier for the Add Calculated Column transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier AddCalculatedColumnDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.AddCalculatedColumnDataTransformation",
			Resources.Transformations_AddCalculatedColumn_DisplayName,
			Resources.Transformations_AddCalculatedColumn_Description);

		/// <summary>
		/// The identifier for the Filter Rows transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier FilterRowsDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.FilterDataTransformation",
			Resources.Transformations_FilterRows_DisplayName,
			Resources.Transformations_FilterRows_Description);

		/// <summary>
		/// The identifier for the Replace Column transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier ReplaceColumnDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.ReplaceColumnDataTransformation",
			Resources.Transformations_ReplaceColumn_DisplayName,
			Resources.Transformations_ReplaceColumn_Description);

		/// <summary>
		/// The identifier for the Replace Specific Value transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier ReplaceSpecificValueDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.ReplaceSpecificValueDataTransformation",
			Resources.Transformations_ReplaceSpecificValue_DisplayName,
			Resources.Transformations_ReplaceSpecificValue_Description);

		/// <summary>
		/// The identifier for the Replace Values transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier ReplaceValuesDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.ReplaceValuesDataTransformation",
			Resources.Transformations_ReplaceValue_DisplayName,
			Resources.Transformations_ReplaceValue_Description);

		/// <summary>
		/// The identifier for the Change Data Type transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier ChangeDataTypeDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.ChangeDataTypeDataTransformation",
			Resources.Transformations_ChangeDataType_DisplayName,
			Resources.Transformations_ChangeDataType_Description);

		/// <summary>
		/// The identifier for the Change Name transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier ChangeNameDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.ChangeNameDataTransformation",
			Resources.Transformations_ChangeName_DisplayName,
			Resources.Transformations_ChangeName_Description);

		/// <summary>
		/// The identifier for the Data Function transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier DataFunctionDataTransformation = CreateEltenoTypeIdentifier(
			"Elteno.DataFunctionDataTransformation",
			Elteno.Dxp.Framework.Properties.Resources.DataFunction,
			Resources.Transformations_DataFunction_Description);

		/// <summary>
		/// The identifier for the Normalization transformation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static readonly TypeIdentifier NormalizationTransformation = CreateEltenoTypeIdentifier(
			"Elteno.NormalizationTransformation",
			Resources.Transformations_Normalization_DisplayName,
			Resources.Transformations_Normalization_Description);
	}
}
