using System;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Components;

namespace Elteno.Dxp.Forms.Data.Formatter
{
	/// <summary>
	///  Defines a custom settings control for use with the <see cref="GeneralFormatterPanel"/> customize options.
	/// </summary>
	internal interface IFormatterSettingsControl
	{
		/// <summary>
		/// Gets the display name of the custom settings control.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets the formatter type the settings control is used for.
		/// </summary>
		FormattingTypes Type { get; }
		
		/// <summary>
		/// Gets or sets the <see cref="IFormatterSettings"/> for the current type of formatter.
		/// </summary>
		IFormatterSettings Settings { get; set; }

		/// <summary>
		/// The event that is triggered when the formatter settings are changed.
		/// </summary>
		event EventHandler SettingsChanged;

		/// <summary>
		/// Gets a new instance of the <see cref="DataFormatterBase"/> formatter corresponding to the settings.
		/// </summary>
		/// <returns>A new <see cref="DataFormatterBase"/> instance.</returns>
		DataFormatterBase GetFormatter();
		
		/// <summary>
		/// Applies the <see cref="DataFormatterBase"/> to UI.
		/// </summary>
		/// <param name="formatter">Formatter that settings should be applied from.</param>
		void SetFormatter(DataFormatterBase formatter);
	}
}
