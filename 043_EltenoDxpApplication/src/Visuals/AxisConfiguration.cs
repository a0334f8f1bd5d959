using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Compatibility;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines criteria for column compatibility with an axis.
	/// </summary>
	[Serializable]
	[PersistenceVersion(8, 0)]
	internal sealed class AxisConfiguration : ISerializable, ISupportedDataTypeConstraint
	{
		/// <summary>
		/// Only the axis mode is fixed at construction; the other settings are set through object
		/// initializers in the factory methods.
		/// </summary>
		private readonly AxisMode preferredAxisMode;

		private bool supportsAxisModes;
		private bool supportsMultipleExpressions;
		private bool supportsAggregation;
		private bool supportsSplit;
		private bool supportsTransformations;
		private bool supportsMultipleScalings;
		private bool isAnnotating;
		private CategoryMode preferredCategoryMode;

		private bool supportsNumeric;
		private bool supportsDateTime;
		private bool supportsTimeSpan;
		private bool supportsString;
		private bool supportsBoolean;
		private bool supportsComplex;

		/// <summary>
		/// New configurations start with ShowFiltered and transformations on, and with every data
		/// type unsupported until a factory enables some.
		/// </summary>
		private AxisConfiguration(AxisMode preferredAxisMode)
		{
			this.preferredAxisMode = preferredAxisMode;
			preferredCategoryMode = CategoryMode.ShowFiltered;
			supportsTransformations = true;
		}

		private AxisConfiguration(SerializationInfo info, StreamingContext context)
		{
			preferredAxisMode = (AxisMode)info.GetValue("preferredAxisMode", typeof(AxisMode));
			supportsAxisModes = info.GetBoolean("supportsAxisModes");
			supportsMultipleExpressions = info.GetBoolean("supportsMultipleExpressions");
			supportsAggregation = info.GetBoolean("supportsAggregation");
			supportsSplit = info.GetBoolean("supportsSplit");
			supportsTransformations = info.GetBoolean("supportsTransformations");
			// The version is needed because the data type flags and category mode are stored under
			// different names in older documents.
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(AxisConfiguration));
			supportsMultipleScalings = info.GetBoolean("supportsMultipleScalings");
			isAnnotating = info.GetBoolean("isAnnotating");

			// Before 6.0 only two flags were stored; all types except complex win when both are
			// set, and also when neither is set.
			if (persistedVersion.IsLessThan(6, 0))
			{
				bool set = false;
				if (info.GetBoolean("supportsNumericOnly"))
				{
					SetSupportsNumericDataTypesOnly();
					set = true;
				}

				if (info.GetBoolean("supportsAllTypes"))
				{
					SetSupportsAllDataTypesExceptComplex();
					set = true;
				}

				// Neither old flag being set is read as supporting every non-complex type.
				if (!set) // both flags where false
				{
					SetSupportsAllDataTypesExceptComplex();
				}
			}

			if (persistedVersion.GreaterThanOrEqual(6, 0))
			{
				supportsNumeric = info.GetBoolean("supportsNumeric");
				supportsBoolean = info.GetBoolean("supportsBoolean");
				supportsComplex = info.GetBoolean("supportsComplex");
				supportsDateTime = info.GetBoolean("supportsDateTime");
				supportsString = info.GetBoolean("supportsString");
				supportsTimeSpan = info.GetBoolean("supportsTimeSpan");
			}

			if (persistedVersion.GreaterThanOrEqual(8, 0))
			{
				preferredCategoryMode = (CategoryMode)info.GetValue("preferredCategoryMode", typeof(CategoryMode));
			}
			else
			{
				// Before 8.0 a nesting mode was stored instead: NestFiltered maps to ShowFiltered
				// and any other value to ShowAll.
				var mode = (Pre33NestingMode)info.GetValue("preferredNestingMode", typeof(Pre33NestingMode));
				preferredCategoryMode = (mode == Pre33NestingMode.NestFiltered) ? CategoryMode.ShowFiltered : CategoryMode.ShowAll;
			}
		}

		/// <summary>
		/// The preferrable axis mode for this configuration.
		/// </summary>
		public AxisMode PreferredAxisMode
		{
			get
			{
				return preferredAxisMode;
			}
		}

		/// <summary>
		/// The preferrable nesting mode for this configuration.
		/// </summary>
		public CategoryMode PreferredCategoryMode
		{
			get { return preferredCategoryMode; }
			private set { preferredCategoryMode = value; }
		}

		/// <summary>
		/// True if the axis supports setting the axis modes, false if not.
		/// </summary>
		public bool SupportsAxisModes
		{
			get
			{
				return supportsAxisModes;
			}
			private set
			{
				supportsAxisModes = value;
			}
		}

		/// <summary>
		/// True if the axis supports only numeric data types, false if not.
		/// </summary>
		public bool SupportsNumericOnly
		{
			get
			{
				// True only when numeric is the single supported type; complex counts too, so
				// enabling it makes this false.
				return supportsNumeric && !supportsBoolean && !supportsComplex && !supportsDateTime && !supportsString && !supportsTimeSpan;
			}
		}

		/// <summary>
		/// True if this axis configuration only supports numeric and time span data types, false if not.
		/// </summary>
		public bool SupportsNumericAndTimeSpanOnly
		{
			get
			{
				return supportsNumeric && supportsTimeSpan && !supportsBoolean && !supportsComplex && !supportsDateTime && !supportsString;
			}
		}

		/// <summary>
		/// True if the axis supports all non-complex data types, false otherwise.
		/// </summary>
		public bool SupportsAllNonComplexTypes
		{
			get
			{
				// Complex support is ignored here, so this stays true when complex types are also
				// enabled.
				return supportsNumeric && supportsBoolean && supportsDateTime && supportsString && supportsTimeSpan;
			}
		}

		/// <summary>
		/// True if the axis supports splitting, false if not
		/// </summary>
		public bool SupportsSplit
		{
			get { return supportsSplit; }
			internal set { supportsSplit = value; }
		}

		/// <summary>
		/// True if the axis supports multiple expressions, false if not
		/// </summary>
		public bool SupportsMultipleExpressions
		{
			get { return supportsMultipleExpressions; }
			internal set { supportsMultipleExpressions = value; }
		}

		/// <summary>
		/// True if the axis supports aggregation functions, for example Sum and Average, false if not
		/// </summary>
		public bool SupportsAggregation
		{
			get { return supportsAggregation; }
			internal set { supportsAggregation = value; }
		}

		/// <summary>
		/// True if this configuration is for anntation axes.
		/// </summary>
		public bool IsAnnotating
		{
			get { return isAnnotating; }
			internal set { isAnnotating = value; }
		}

		/// <summary>
		/// True to enable Excel-like column transformations on the columns on this axis, false otherwise.
		/// </summary>
		public bool SupportsTransformations
		{
			get { return supportsTransformations; }
			set { supportsTransformations = value; }
		}

		/// <summary>
		/// If there are several expressions, and this is set to false, then the scalings should be the same for all expressions
		/// </summary>
		public bool SupportsMultipleScalings
		{
			get { return supportsMultipleScalings; }
			internal set { supportsMultipleScalings = value; }
		}

		/// <summary>
		/// True if the axis supports numeric values, false if not.
		/// </summary>
		public bool SupportsNumeric
		{
			get { return supportsNumeric; }
			set { supportsNumeric = value; }
		}

		/// <summary>
		/// True if the axis supports date and time values, false if not.
		/// </summary>
		public bool SupportsDateTime
		{
			get { return supportsDateTime; }
			set { supportsDateTime = value; }
		}

		/// <summary>
		/// True if the axis supports timespan values, false if not.
		/// </summary>
		public bool SupportsTimeSpan
		{
			get { return supportsTimeSpan; }
			set { supportsTimeSpan = value; }
		}

		/// <summary>
		/// True if the axis supports text strings, false if not.
		/// </summary>
		public bool SupportsString
		{
			get { return supportsString; }
			set { supportsString = value; }
		}

		/// <summary>
		/// True if the axis supports boolean (boxed bit) values, false if not.
		/// </summary>
		public bool SupportsBoolean
		{
			get { return supportsBoolean; }
			set { supportsBoolean = value; }
		}

		/// <summary>
		/// True if the axis supports complex data types such as embedded images, false if not.
		/// </summary>
		public bool SupportsComplex
		{
			get { return supportsComplex; }
			set { supportsComplex = value; }
		}

		/// <summary>
		/// Creates configuration for a categorical-only axis.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration CategoricalAxis()
		{
			return CategoricalAxis(false);
		}

		/// <summary>
		/// Creates configuration for a categorical-only axis.
		/// </summary>
		/// <param name="supportsComplex"></param>
		/// <returns></returns>
		public static AxisConfiguration CategoricalAxis(bool supportsComplex)
		{
			// Complex support is applied after the categorical defaults, because those clear it.
			AxisConfiguration configuration = CategoricalAxis(CategoryMode.ShowFiltered);
			configuration.SupportsComplex = supportsComplex;
			return configuration;
		}

		/// <summary>
		/// Creates configuration for a categorical-only axis.
		/// </summary>
		/// <param name="preferredCategoryMode">The nesting mode for this configuration.</param>
		/// <returns></returns>
		public static AxisConfiguration CategoricalAxis(CategoryMode preferredCategoryMode)
		{
			// Categorical axes cannot switch axis mode and do not offer column transformations.
			var result = new AxisConfiguration(AxisMode.Categorical) { SupportsAxisModes = false, PreferredCategoryMode = preferredCategoryMode, SupportsTransformations = false };
			result.SetSupportsAllDataTypesExceptComplex();

			return result;
		}

		/// <summary>
		/// Creates configuration for a continuous-only axis.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration ContinuousAxis()
		{
			// The continuous axis allows string but not boolean or complex, see
			// SetSupportsAllContinuousAxisDataTypes.
			var result = new AxisConfiguration(AxisMode.Continuous) { SupportsAxisModes = false, SupportsAggregation = true, SupportsSplit = false };
			result.SetSupportsAllContinuousAxisDataTypes();
			return result;
		}

		/// <summary>
		/// Creates configuration for an axis with at most one expression with numeric and time span.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration NumericAndTimeSpanSingleAxis()
		{
			// Only the flags set here are on; date, string, boolean and complex stay unsupported
			// from the constructor defaults.
			return new AxisConfiguration(AxisMode.Continuous) { SupportsMultipleExpressions = false, SupportsAggregation = true, SupportsSplit = false, SupportsNumeric = true, SupportsTimeSpan = true };
		}

		/// <summary>
		/// Creates configuration for an axis with at most one expression with numeric.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration NumericOnlySingleAxis()
		{
			return new AxisConfiguration(AxisMode.Continuous) { SupportsMultipleExpressions = false, SupportsAggregation = true, SupportsSplit = false, SupportsNumeric = true, SupportsTimeSpan = false };
		}

		/// <summary>
		/// Creates configuration for an axis with numeric and multiple expressions.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration NumericOnlyMultipleAxis()
		{
			return NumericOnlyMultipleAxis(true, true, false, false);
		}

		/// <summary>
		/// Creates configuration for axis for numeric and time span and multiple expressions.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration NumericAndTimeSpanMultipleAxis()
		{
			return NumericAndTimeSpanMultipleAxis(true, true, false, false);
		}

		/// <summary>
		/// Creates configuration for an axis with numeric and multiple expressions.
		/// </summary>
		/// <param name="supportsTransformations">Indicating if transformations are supported.</param>
		/// <param name="supportsAggregation">Indicating if aggregation functions are supported.</param>
		/// <param name="supportsSplit">Indicating if split operation are supported.</param>
		/// <param name="supportsMultipleScalings">Indicating is multiple scalings are supported.</param>
		/// <returns></returns>
		public static AxisConfiguration NumericOnlyMultipleAxis(bool supportsTransformations, bool supportsAggregation, bool supportsSplit, bool supportsMultipleScalings)
		{
			return NumericMultipleAxis(supportsTransformations, supportsAggregation, supportsSplit, supportsMultipleScalings, false);
		}

		/// <summary>
		/// Creates configuration for an axis with numeric and time span and multiple expressions.
		/// </summary>
		/// <param name="supportsTransformations">Indicating if transformations are supported.</param>
		/// <param name="supportsAggregation">Indicating if aggregation functions are supported.</param>
		/// <param name="supportsSplit">Indicating if split operation are supported.</param>
		/// <param name="supportsMultipleScalings">Indicating is multiple scalings are supported.</param>
		/// <returns></returns>
		public static AxisConfiguration NumericAndTimeSpanMultipleAxis(bool supportsTransformations, bool supportsAggregation, bool supportsSplit, bool supportsMultipleScalings)
		{
			return NumericMultipleAxis(supportsTransformations, supportsAggregation, supportsSplit, supportsMultipleScalings, true);
		}

		/// <summary>
		/// Creates configuration for a general axis with at most one expression.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration GeneralSingleAxis()
		{
			return GeneralSingleAxis(AxisMode.Continuous);
		}

		/// <summary>
		/// Creates configuration for a general axis with at most one expression.
		/// </summary>
		/// <param name="supportsComplex">Indicating if complex data types are supported.</param>
		/// <returns></returns>
		public static AxisConfiguration GeneralSingleAxis(bool supportsComplex)
		{
			AxisConfiguration configuration = GeneralSingleAxis(AxisMode.Continuous);
			// Set after the general defaults, which would otherwise clear complex support.
			configuration.SupportsComplex = supportsComplex;
			return configuration;
		}

		/// <summary>
		/// Creates configuration for a general axis with at most one expression.
		/// </summary>
		/// <param name="preferredAxisMode">The axis mode to use.</param>
		/// <returns></returns>
		public static AxisConfiguration GeneralSingleAxis(AxisMode preferredAxisMode)
		{
			return GeneralSingleAxis(preferredAxisMode, CategoryMode.ShowFiltered);
		}

		/// <summary>
		/// Creates configuration for a general axis with at most one expression.
		/// </summary>
		/// <param name="preferredAxisMode">The axis mode to use.</param>
		/// <param name="preferredCategoryMode">The category mode to use.</param>
		/// <returns></returns>
		public static AxisConfiguration GeneralSingleAxis(AxisMode preferredAxisMode, CategoryMode preferredCategoryMode)
		{
			var result = new AxisConfiguration(preferredAxisMode) { SupportsAxisModes = true, PreferredCategoryMode = preferredCategoryMode, SupportsMultipleExpressions = false, SupportsAggregation = true, SupportsSplit = true };
			result.SetSupportsAllDataTypesExceptComplex();

			return result;
		}

		/// <summary>
		/// Creates configuration for a continuous axis with single expression and optional multiple scaling.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration ContinuousSingleAxis(bool supportsMultipleScaling)
		{
			var result = new AxisConfiguration(AxisMode.Continuous) { PreferredCategoryMode = CategoryMode.ShowFiltered, SupportsAxisModes = false, SupportsMultipleExpressions = false, SupportsAggregation = true, SupportsSplit = false, SupportsMultipleScalings = supportsMultipleScaling };
			// Numeric only, so time span is not accepted on this axis.
			result.SetSupportsNumericDataTypesOnly();

			return result;
		}

		/// <summary>
		/// Creates configuration for a general axis with multiple scalings.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration GeneralMultipleScalingsAxis()
		{
			return GeneralMultipleAxis(AxisMode.Continuous, CategoryMode.ShowFiltered, true, false);
		}

		/// <summary>
		/// Creates configuration for a general axis with multiple scalings.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration GeneralMultipleScalingsAxis(bool supportsComplex)
		{
			return GeneralMultipleAxis(AxisMode.Continuous, CategoryMode.ShowFiltered, true, supportsComplex);
		}

		/// <summary>
		/// Creates configuration for a general axis with a single expression that can be split, but not aggregated.
		/// </summary>
		/// <returns></returns>
		public static AxisConfiguration SplittingAxis(AxisMode preferredAxisMode, bool supportsComplex)
		{
			// Split is supported while aggregation is off; complex support is applied after the
			// type defaults, which clear it.
			var result = new AxisConfiguration(preferredAxisMode) { SupportsAxisModes = true, PreferredCategoryMode = CategoryMode.ShowFiltered, SupportsMultipleExpressions = false, SupportsAggregation = false, SupportsSplit = true };
			result.SetSupportsAllDataTypesExceptComplex();
			result.SupportsComplex = supportsComplex;
			return result;
		}

		/// <summary>
		/// Determines if the given data type is allowed according to the support settings.
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public bool IsSupportedDataType(DataType dataType)
		{
			// Checks run in turn and the first supported category wins; a type matching none of
			// the enabled categories is rejected.
			if (dataType.IsNumeric && supportsNumeric)
			{
				return true;
			}
			if (dataType.IsTime && supportsDateTime)
			{
				return true;
			}
			if (dataType == DataType.TimeSpan && supportsTimeSpan)
			{
				return true;
			}
			if (dataType == DataType.String && supportsString)
			{
				return true;
			}
			if (dataType == DataType.Boolean && supportsBoolean)
			{
				return true;
			}
			// Any non-simple type is accepted when complex support is on, whatever its specific
			// kind.
			if (!dataType.IsSimple && supportsComplex)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Determines if the given data type is appropriate to use for a continuous axis, i.e. for an axis that could be supported by lines on a visualizations.
		/// </summary>
		/// <param name="dataType">The data type to test.</param>
		/// <returns></returns>
		public bool CanBeContinuousDataType(DataType dataType)
		{
			if (IsSupportedDataType(dataType))
			{
				// A supported type still counts as continuous only if it is numeric, date/time or
				// time span, so string and boolean never qualify.
				if (dataType.IsNumeric || dataType.IsTime || dataType == DataType.TimeSpan)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the configuration to support all non-complex data types.
		/// </summary>
		public void SetSupportsAllDataTypesExceptComplex()
		{
			supportsBoolean = true;
			supportsDateTime = true;
			supportsNumeric = true;
			supportsString = true;
			supportsTimeSpan = true;

			supportsComplex = false;
		}

		/// <summary>
		/// Sets the support for the numeric data types only.
		/// </summary>
		public void SetSupportsNumericDataTypesOnly()
		{
			supportsNumeric = true;
			supportsBoolean = false;
			supportsDateTime = false;
			supportsString = false;
			supportsTimeSpan = false;

			supportsComplex = false;
		}

		/// <summary>
		/// Gets the serialization data.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// All keys are always written in the 8.0 layout; the old nesting-mode and numeric-only
			// keys are only read, never written.
			info.AddValue("preferredAxisMode", preferredAxisMode);
			info.AddValue("preferredCategoryMode", preferredCategoryMode);
			info.AddValue("supportsAxisModes", supportsAxisModes);
			info.AddValue("supportsMultipleExpressions", supportsMultipleExpressions);
			info.AddValue("supportsAggregation", supportsAggregation);
			info.AddValue("supportsSplit", supportsSplit);
			info.AddValue("supportsTransformations", supportsTransformations);
			info.AddValue("supportsMultipleScalings", supportsMultipleScalings);
			info.AddValue("isAnnotating", isAnnotating);

			info.AddValue("supportsNumeric", supportsNumeric);
			info.AddValue("supportsBoolean", supportsBoolean);
			info.AddValue("supportsComplex", supportsComplex);
			info.AddValue("supportsDateTime", supportsDateTime);
			info.AddValue("supportsString", supportsString);
			info.AddValue("supportsTimeSpan", supportsTimeSpan);
		}

		private static AxisConfiguration GeneralMultipleAxis(AxisMode preferredAxisMode, CategoryMode preferredCategoryMode, bool supportsMultipleScalings, bool supportsComplex)
		{
			var result = new AxisConfiguration(preferredAxisMode) { SupportsAxisModes = true, PreferredCategoryMode = preferredCategoryMode, SupportsMultipleScalings = supportsMultipleScalings, SupportsMultipleExpressions = true, SupportsAggregation = true, SupportsSplit = true };
			result.SetSupportsAllDataTypesExceptComplex();
			result.SupportsComplex = supportsComplex;
			return result;
		}

		private static AxisConfiguration NumericMultipleAxis(bool supportsTransformations, bool supportsAggregation, bool supportsSplit, bool supportsMultipleScalings, bool supportsTimeSpan)
		{
			// Apart from numeric and optional time span, every data type stays unsupported from
			// the constructor defaults.
			return new AxisConfiguration(AxisMode.Continuous) { SupportsMultipleExpressions = true, SupportsAggregation = supportsAggregation, SupportsSplit = supportsSplit, SupportsTransformations = supportsTransformations, SupportsMultipleScalings = supportsMultipleScalings, SupportsNumeric = true, SupportsTimeSpan = supportsTimeSpan };
		}

		/// <summary>
		/// Boolean and complex flags are left untouched, so they keep whatever value the
		/// configuration already had.
		/// </summary>
		private void SetSupportsAllContinuousAxisDataTypes()
		{
			supportsDateTime = true;
			supportsNumeric = true;
			supportsTimeSpan = true;
			supportsString = true;
		}
	}
}
