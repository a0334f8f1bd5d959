/*
 * Declares PctOutliers aggregations. RealOVPAggregation takes Real, Integer, LongInteger and
 * SingleReal inputs and returns Real, while DecimalOVPAggregation takes Currency and returns
 * Currency. Each passes the result column properties from its own CreateProperties, which starts
 * from the result type's default properties and sets a read-only percentage formatter in place of
 * the default one.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	[DoNotUseOutsideAssembly]
	internal class RealOVPAggregation : InternalAggregationMethod, IPublicMethod
	{		
		private readonly DataType inputType;

		/// <summary>
		/// CreateProperties has to be static to be callable in the base constructor argument list.
		/// </summary>
		internal RealOVPAggregation(DataType inputType) : 
			base("PctOutliers", DataType.Real, LicensedFeatures.AdvancedAggregationMethods, CreateProperties(), CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVPAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVPAggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name + "$" + this.inputType; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new RealOVPAggregation(DataType.Real));
			dataMethods.Add(new RealOVPAggregation(DataType.Integer));
			dataMethods.Add(new RealOVPAggregation(DataType.LongInteger));
			dataMethods.Add(new RealOVPAggregation(DataType.SingleReal));
		}

		private static ImmutableDataColumnProperties CreateProperties()
		{
			// Starts from Real's default properties and overrides only the Formatter entry.
			WrappedPropertyContainer defaultProperties = new WrappedPropertyContainer(DataType.Real.DefaultProperties);

			// The cast requires the Real type's localized formatter to be a NumberFormatter;
			// otherwise it throws InvalidCastException.
			NumberFormatter defaultFormatter = (NumberFormatter) DataType.Real.CreateLocalizedFormatter();
			defaultFormatter.Category = NumberFormatCategory.Percentage;
			defaultFormatter.DecimalDigits = -1;
			// The adjusted formatter is stored through AsReadOnly under the "Formatter" key, which
			// replaces the default formatter for result columns.
			defaultProperties.SetProperty("Formatter", defaultFormatter.AsReadOnly());
			
			return new ImmutableDataColumnProperties(defaultProperties);
		}
	}

	[DoNotUseOutsideAssembly]
	internal class DecimalOVPAggregation : InternalAggregationMethod, IPublicMethod
	{
		/// <summary>
		/// Unlike the real variant, the result type here stays Currency, and CreateProperties
		/// follows it.
		/// </summary>
		public DecimalOVPAggregation() : 
			base("PctOutliers", DataType.Currency, LicensedFeatures.AdvancedAggregationMethods, CreateProperties(), CalculationType.Columns(DataType.Currency))
		{			
		}

		public string Description
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVPAggregation_Description; }
		}

		public string DisplayName
		{
			get { return Elteno.Dxp.Data.Properties.Resources.OVPAggregation_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name + "$" + DataType.Currency; }
		}

		private static ImmutableDataColumnProperties CreateProperties()
		{
			// Same steps as the RealOVPAggregation version, but built on the Currency type's
			// defaults and localized formatter, so the cast to NumberFormatter applies to that
			// formatter.
			WrappedPropertyContainer defaultProperties = new WrappedPropertyContainer(DataType.Currency.DefaultProperties);

			NumberFormatter defaultFormatter = (NumberFormatter) DataType.Currency.CreateLocalizedFormatter();
			defaultFormatter.Category = NumberFormatCategory.Percentage;
			defaultFormatter.DecimalDigits = -1;
			defaultProperties.SetProperty("Formatter", defaultFormatter.AsReadOnly());

			return new ImmutableDataColumnProperties(defaultProperties);
		}
	}
}
