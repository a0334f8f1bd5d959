using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// The cell of the calculated value miniature visualization.
	/// </summary>
	/// <threadsafety static="true" instance="false"/>
	[DoNotUseOutsideAssembly]
	internal sealed class CalculatedValueCell : MiniatureVisualizationCell<CalculatedValueMiniatureVisualization>
	{
		/// <summary>
		/// All fields are readonly, so a cell is an immutable snapshot of one computed value for
		/// display.
		/// </summary>
		private readonly SfFontStyle fontStyle;
		private readonly string formattedValue;
		private readonly double numericValue;
		private readonly ColorInfo textColor;
		private readonly ColorInfo textColorSecondary;
		private readonly object value;
		private readonly DataType dataType;
		private readonly IDataFormatter formatter;

		/// <summary>
		/// For internal use only.
		/// </summary>
		public CalculatedValueCell(string formattedValue, Color textColor, Color textColorSecondary, double numericValue, object value, SfFontStyle fontStyle, string toolTipValue, bool isMarked, DataType dataType, IDataFormatter formatter) : base(toolTipValue, isMarked, Size.Empty)
		{
			this.formattedValue = formattedValue;
			this.value = value;
			this.numericValue = numericValue;
			// Colors are stored as ColorInfo and turned back into Color on each read by TextColor
			// and TextColorSecondary.
			this.textColor = ColorInfo.FromColor(textColor);
			this.textColorSecondary = ColorInfo.FromColor(textColorSecondary);
			this.fontStyle = fontStyle;
			this.dataType = dataType;
			this.formatter = formatter;
		}

		/// <summary>
		/// Gets the font style.
		/// </summary>
		public SfFontStyle FontStyle
		{
			get { return fontStyle; }
		}

		/// <summary>
		/// Gets the formatted value.
		/// </summary>
		public string FormattedValue
		{
			get { return formattedValue; }
		}

		/// <summary>
		/// Gets the numeric value.
		/// </summary>
		public double NumericValue
		{
			get { return numericValue; }
		}

		/// <summary>
		/// Gets the color of the main text.
		/// </summary>
		public Color TextColor
		{
			get { return textColor.ToColor(); }
		}

		/// <summary>
		/// Gets the color of the secondary text.
		/// </summary>
		public Color TextColorSecondary
		{
			get { return textColorSecondary.ToColor(); }
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		public object Value
		{
			get { return value; }
		}

		/// <summary>
		/// Gets the formatter.
		/// </summary>
		public IDataFormatter Formatter
		{
			get { return this.formatter; }
		}

		/// <summary>
		/// Gets the data type.
		/// </summary>
		public DataType DataType
		{
			get { return dataType; }
		}

		/// <summary>
		/// Gets the DataValue.
		/// </summary>
		public DataValue DataValue
		{
			// A new DataValue is built from DataType and Value on every access; it is not cached.
			get { return Elteno.Dxp.Data.DataValue.Create(this.DataType, this.Value); }
		}

		/// <summary>
		/// Gets the details.
		/// </summary>
		public override string GetDetails()
		{
			// The details text is the same string as the formatted display value.
			return FormattedValue;
		}
	}
}
