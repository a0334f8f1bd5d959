using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Rules {
	/// <summary>
	/// A rule definition configuration is the super-set of all the rule definitions
	/// used in a View. E.g, one scorecard column could be rules defined in
	/// scorecard view and another in a marker.
	/// </summary>
	[Immutable]
	internal class RuleDefinitionConfiguration {
		private readonly ImmutableList<RuleDefinition> ruleDefinitions;
		private readonly bool keepBooleanColumns;

		/// <summary>
		/// The list is copied, so later changes to the caller's collection do not affect this
		/// configuration.
		/// </summary>
		public RuleDefinitionConfiguration(ICollection<RuleDefinition> ruleDefinitions, bool keepBooleanColumns) {
			this.ruleDefinitions = new ImmutableList<RuleDefinition>(ruleDefinitions);
			this.keepBooleanColumns = keepBooleanColumns;
		}

		public IList<RuleDefinition> RuleDefinitions {
			get { return this.ruleDefinitions; }
		}

		public bool KeepBooleanColumns {
			get { return this.keepBooleanColumns; }
		}
	}
}
