using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The definitions a visual's filter rules give the data layer, as a visual builds one for each
	/// of its rules into its one data configuration.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class FilterRuleDefinitionTests
	{
		/// <summary>
		/// Two filter rules whose condition gives a number, not true or false, are both built
		/// without a condition, and the visual gets one warning for them.
		/// </summary>
		[Fact]
		public void TwoFilterRulesWithANumberConditionGiveOneWarning()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("City\tVisits\r\nDenver\t3\r\n")));
				Document document = application.Document;
				DataTable table = document.Data.Tables.Single();
				var typeCheckContext = new QualifiedTypeCheckContext(table, null);
				var methods = document.Context.GetService<GlobalMethodRegistry>();
				var placeHolder = new PlaceHolderColumn("Value");
				RuleDefinitionContext context = RuleDefinitionContextBuilder.CreateForSingleColumn(Guid.NewGuid(), new CategoryKey("Visits"), placeHolder, true).Build();
				var warnings = new Dictionary<string, IList<string>>();

				var first = new RuleDefinition(typeCheckContext, methods, context, Guid.NewGuid(), false, placeHolder.Expression + " + 1", null, table.Name, null, true, warnings);
				var second = new RuleDefinition(typeCheckContext, methods, context, Guid.NewGuid(), false, placeHolder.Expression + " * 2", null, table.Name, null, true, warnings);

				Assert.Null(first.Conditions.Single());
				Assert.Null(second.Conditions.Single());
				Assert.Single(warnings);
			});
		}
	}
}
