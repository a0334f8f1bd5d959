using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Computations.AggregationMethods
{
	/// <summary>
	/// Internal method used for the Concatenate-concept which allows creation of an aggregation node (in a query tree) for the concatenated result of a group.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConcatAggregation : InternalAggregationMethod, IPublicMethod {
		/// <summary>
		/// The input type is kept so that each registered overload gets its own operator name.
		/// </summary>
		private readonly DataType inputType;

		internal ConcatAggregation(DataType inputType)
			: base("Concatenate", DataType.String, LicensedFeatures.AdvancedAggregationMethods, CalculationType.Columns(inputType)) {
			this.inputType = inputType;
		}

		public string Description => Resources.ConcatenateMethod_Description;

		public string DisplayName => Resources.ConcatenateMethod_DisplayName;

		public override string Section => Sections.TextFunctions;

		/// <summary>
		/// The column Formatter is declared as used, so a change of formatting counts as an input
		/// to the concatenated text.
		/// </summary>
		internal override IList<string> ColumnPropertiesUsed => new List<string>() { "Formatter" };

		/// <summary>
		/// The name is suffixed per input type, for example "Concatenate$" followed by the type, so
		/// the overloads stay distinct.
		/// </summary>
		internal override string QueryOperatorName => Name + "$" + inputType;

		/// <summary>
		/// Adds the methods in this file into the <paramref name="dataMethods"/>-list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (DataType inputType in DataType.AvailableDataTypes)
			{
				// Binary columns get no Concatenate overload.
				if (!DataType.Binary.Equals(inputType))
				{
					dataMethods.Add(new ConcatAggregation(inputType));
				}
			}
		}
	}
}
