/*
 * Indexable, reorderable collection of IRule items that exposes a collection-wide RuleType and an
 * AppearanceTrigger.
 */
using System.Collections;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	internal interface IRuleCollection : IEnumerable
	{
		Trigger AppearanceTrigger { get; }

		bool HasContinuousRuleMode { get; }

		void Move(int fromIndex, int toIndex);

		bool Remove(IRule rule);

		int Count { get; }

		ColorRuleType RuleType { get; }

		IRule this[int index] { get; }

		int IndexOf(IRule rule);

		/// <summary>
		/// Both overloads return the IRule they create; the second one also binds a RuleColumn.
		/// </summary>
		IRule Add(RuleAttributes attributes, RuleCondition ruleCondition);
		IRule Add(RuleAttributes attributes, RuleCondition ruleCondition, RuleColumn ruleColumn);
		/// <summary>
		/// Write-only property: callers can set this flag but never read it back through the
		/// interface.
		/// </summary>
		bool IsRequestingColorColumn { set; }
	}
}
