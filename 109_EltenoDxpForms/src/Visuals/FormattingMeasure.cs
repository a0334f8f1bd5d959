/*
 * Pairs a FormattingMeasureListEntry with the name shown for it and a flag. The flag says whether
 * the entry should read as inheriting the axis formatter when it defines none of its own.
 * GetDisplayEntry yields a (display name, formatter name) pair for a list row.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.FormatterSettings;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Forms.Visuals
{
	internal sealed class FormattingMeasure
	{
		public FormattingMeasure(FormattingMeasureListEntry entry, string displayName, bool inheritsAxisFormatter)
		{
			this.entry = entry;
			this.displayName = displayName;
			this.inheritsAxisFormatter = inheritsAxisFormatter;
		}

		public FormattingMeasureListEntry Entry
		{
			get { return entry; }
		}

		/// <summary>
		/// Builds the entry from host, key and data type; inheritsAxisFormatter is false unless
		/// given.
		/// </summary>
		public static FormattingMeasure Create(IFormattingHost formattingHost, CategoryKey categoryKey, DataType dataType, string displayName, bool inheritsAxisFormatter = false)
		{
			return new FormattingMeasure(new FormattingMeasureListEntry(formattingHost, categoryKey, dataType), displayName, inheritsAxisFormatter);
		}

		public KeyValuePair<string, string> GetDisplayEntry()
		{
			// The formatter name is empty when no formatter is defined for the entry and
			// inheritsAxisFormatter is false.
			string formatterName = entry.GetFormatterName(inheritsAxisFormatter);
			KeyValuePair<string, string> displayEntry = new KeyValuePair<string, string>(displayName, formatterName);
			return displayEntry;
		}

		private readonly FormattingMeasureListEntry entry;
		private readonly string displayName;
		private readonly bool inheritsAxisFormatter;
	}
}
