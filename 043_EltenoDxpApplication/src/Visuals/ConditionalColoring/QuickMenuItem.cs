/*
 * Holds a menu entry's display text, its QuickPickItem and an optional ConditionValueType, all
 * fixed by the constructor because the setters are private.
 */
using Elteno.Dxp.Data.Rules;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	internal class QuickMenuItem
	{
		internal QuickMenuItem(string text, QuickPickItem quickPickItem, ConditionValueType? type)
		{
			this.Text = text;
			this.QuickPickItem = quickPickItem;
			this.Type = type;
		}

		public string Text { get; private set; }

		public QuickPickItem QuickPickItem { get; private set; }

		public ConditionValueType? Type { get; private set; }
	}
}
