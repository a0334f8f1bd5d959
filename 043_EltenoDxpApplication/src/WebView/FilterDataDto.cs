using System;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Represents a data transfer object for filter data.
	/// </summary>
	internal class FilterDataDto
	{
		public Guid FilterId { get; set; }
		public string NameWithoutLineBreaks { get; set; }
		public Guid BaseId { get; set; }
		public Guid ColumnId { get; set; }
		public bool IsEnabled { get; set; }
		public string Tooltip { get; set; }

		/// <summary>
		/// Creates a JsonBundle from the current instance.
		/// </summary>
		public JsonBundle CreateBundle()
		{
			var bundle = new JsonBundle();
			// Id, name and base id are sent only for a real filter; with an empty FilterId the
			// bundle carries just column, enabled state and tooltip.
			if(!FilterId.Equals(Guid.Empty))
			{
				bundle["id"] = FilterId;
				bundle["name"] = NameWithoutLineBreaks;
				bundle["baseid"] = BaseId;
			}

			bundle["columnId"] = ColumnId;
			bundle["enabled"] = IsEnabled;
			bundle["tooltip"] = Tooltip;
			return bundle;
		}
	}
}
