/*
 * Registers the public, non-row-based method "Lag" in two variants for every available data type.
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
	internal sealed class LagMethod : NcfeMethodBase, IPublicMethod
	{
		private readonly bool includeLagArgument;

		public LagMethod(DataType dataType, bool includeLagArgument)
			: base("Lag", dataType, GetArgTypes(dataType, includeLagArgument))
		{
			this.includeLagArgument = includeLagArgument;
		}

		/// <summary>
		/// Each data type adds two entries, so the list grows by twice the number of available
		/// types.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			foreach (DataType dataType in DataType.AvailableDataTypes)
			{
				dataMethods.Add(new LagMethod(dataType, true));
				dataMethods.Add(new LagMethod(dataType, false));
			}
		}

		private static ImmutableList<CalculationType> GetArgTypes(DataType dataType, bool includeLagArgument)
		{
			if (!includeLagArgument) return CalculationType.Columns(dataType);
			return CalculationType.Columns(dataType, DataType.Integer);
		}

		public string Description => DataFunctionsLocalization.LagMethodDescription;
		public string Section => Computations.Sections.StatisticalFunctions;
		public string DisplayName => DataFunctionsLocalization.LagMethodDisplayName;

		public override bool RowBased => false;

		/// <summary>
		/// The two variants share the name "Lag" but get distinct operators: "Lag2" with the
		/// Integer argument and "Lag" without it.
		/// </summary>
		internal override string QueryOperatorName => Name + (includeLagArgument ? "2" : string.Empty);
	}
}
