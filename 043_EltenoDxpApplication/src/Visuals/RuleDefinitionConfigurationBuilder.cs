/*
 * Collects rule definitions for a plot together with the type check context that their expressions
 * are checked in. The context starts with an empty table registered under the plot's view name.
 * TryAddAxisToTypeCheckContext adds single-level axes to it as columns, and Build filters the
 * collected definitions into a RuleDefinitionConfiguration.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	[DoNotUseOutsideAssembly]
	internal class RuleDefinitionConfigurationBuilder
	{
		private readonly List<RuleDefinition> ruleDefinitions;
		private readonly QualifiedTypeCheckContext typeCheckContext;
		private readonly PlotDataConfiguration dataConfiguration;
		private bool keepBooleanColumns;

		public RuleDefinitionConfigurationBuilder(CxxSession session, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, PlotDataConfiguration dataConfiguration)
		{
			ruleDefinitions = new List<RuleDefinition>();
			typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
			// The table starts with no columns, properties or origins, so the view name resolves
			// before any axis column is added through AddAdditionalFakeColumn.
			typeCheckContext.AddFakeTable(dataConfiguration.ViewName, ImmutableList<string>.Empty, ImmutableList<ImmutableDataColumnProperties>.Empty, ImmutableList<ColumnOrigin>.Empty, methodRegistry);
			this.dataConfiguration = dataConfiguration;
			this.keepBooleanColumns = false;
		}

		public QualifiedTypeCheckContext TypeCheckContext
		{
			get { return typeCheckContext; }
		}

		public GlobalMethodRegistry MethodRegistry
		{
			get { return typeCheckContext.GlobalMethodRegistry; }
		}

		public PlotDataConfiguration DataConfiguration
		{
			get { return dataConfiguration; }
		}

		public IList<RuleDefinition> RuleDefinitions
		{
			get { return ruleDefinitions; }
		}

		public static bool TryAddAxisToTypeCheckContext(Axis axis, RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			var plotConfiguration = configurationBuilder.DataConfiguration;
			var axisConfiguration = plotConfiguration.GetAxisConfiguration(axis.Name);
			// An axis the plot data configuration does not know is reported as not added.
			if (axisConfiguration == null)
			{
				return false;
			}
			// Only single-level axes become a column. Multi-level axes add nothing but still
			// return true. The column is named after the forced measure name when the axis is
			// forced to be a measure, else after the axis name, qualified by the view, and it
			// takes the first level's type and origin.
			if (axisConfiguration.LevelCount == 1)
			{
				QualifiedName name = new QualifiedName(axis.ForceIncludeAsMeasureCore ? axis.ForcedMeasureNameCore : axis.Name, configurationBuilder.DataConfiguration.ViewName);
				var dataType = axisConfiguration.LevelTypes[0];

				configurationBuilder.TypeCheckContext.AddAdditionalFakeColumn(name, dataType.DefaultProperties, axisConfiguration.LevelColumnOrigins[0]);
			}

			return true;
		}

		public RuleDefinitionConfiguration Build()
		{
			// Non-filter rules are always kept. A filter rule is dropped when it has no non-null
			// condition; for example, conditions [null, null] or an empty list both exclude it.
			return new RuleDefinitionConfiguration(ruleDefinitions.FindAll(m => !m.IsFilterRule || m.Conditions.Any(c => c != null)), keepBooleanColumns);
		}
	}
}
