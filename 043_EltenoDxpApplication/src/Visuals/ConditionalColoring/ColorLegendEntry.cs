/*
 * Holds one read-only legend entry for a coloring: a display text and color tied to a rule (by
 * Guid and index), a detail Guid and a category key, plus flags for the other item, the empty item
 * and interactivity. Every value is set once by the constructor and exposed through getter-only
 * properties.
 */
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	internal class ColorLegendEntry
	{
		internal delegate void SetColorDelegate(Color color);

		private readonly Color color;
		private readonly string text;
		private readonly CategoryKey key;
		private readonly Guid detailId;
		private readonly Guid ruleId;
		private readonly int ruleIndex;
		private readonly bool isInteractive;
		private readonly bool isOtherItem;
		private readonly bool isEmptyItem;

		/// <summary>
		/// Only the three flags are optional; by default an entry is interactive and is neither the
		/// other item nor the empty item.
		/// </summary>
		public ColorLegendEntry(Guid ruleId, Guid detailId, CategoryKey key, string text, Color color, int ruleIndex, bool isOtherItem = false, bool isEmptyItem = false, bool isInteractive = true)
		{
			this.key = key;
			this.text = text;
			this.color = color;
			this.detailId = detailId;
			this.ruleId = ruleId;
			this.isOtherItem = isOtherItem;
			this.isEmptyItem = isEmptyItem;
			this.isInteractive = isInteractive;
			this.ruleIndex = ruleIndex;
		}

		internal Color Color
		{
			get { return color; }
		}

		internal string Text
		{
			get { return text; }
		}

		internal CategoryKey Key
		{
			get { return key; }
		}

		internal Guid DetailId
		{
			get { return detailId; }
		}

		internal int RuleIndex
		{
			get { return ruleIndex; }
		}

		internal bool IsOtherItem
		{
			get { return isOtherItem; }
		}

		internal bool IsEmptyItem
		{
			get { return isEmptyItem; }
		}

		internal bool IsInteractive
		{
			get { return isInteractive; }
		}

		internal Guid RuleId
		{
			get { return ruleId; }
		}
	}
}
