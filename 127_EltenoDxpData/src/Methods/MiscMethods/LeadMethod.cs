/*
 * Registers the public, non-row-based method "Lead" in two variants for every available data type.
 * One variant takes just a column of that type, and the other takes that column plus an Integer.
 * Both return the column's type.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using DataFunctionsLocalization=Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.Methods.MiscMethods
{
	[DoNotUseOutsideAssembly]
	internal sealed class LeadMethod : NcfeMethodBase, IPublicMethod
	{
		private readonly bool includeLeadArgument;

		public LeadMethod(DataType dataType, bool includeLeadArgument)
			: base("Lead", dataType, GetArgTypes(dataType, includeLeadArgument))
		{
			this.includeLeadArgument = includeLeadArgument;
		}

		/// <summary>
		/// Each data type adds two entries, so the list grows by twice the number of available
		/// types.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (DataType dataType in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new LeadMethod(dataType, true));
				dataMethods.Add(new LeadMethod(dataType, false));
			}
		}

		private static ImmutableList<CalculationType> GetArgTypes(DataType dataType, bool includeLeadArgument)
		{
			if (!includeLeadArgument) return CalculationType.Columns(dataType);
			return CalculationType.Columns(dataType, DataType.Integer);
		}

		public string Description => DataFunctionsLocalization.LeadMethodDescription;
		public string Section => Computations.Sections.StatisticalFunctions;
		public string DisplayName => DataFunctionsLocalization.LeadMethodDisplayName;

		public override bool RowBased => false;

		/// <summary>
		/// The two variants share the name "Lead" but get distinct operators: "Lead2" with the
		/// Integer argument and "Lead" without it.
		/// </summary>
		internal override string QueryOperatorName => Name + (includeLeadArgument ? "2" : string.Empty);
	}
}
