using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Adds pages to a property dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPropertyDialogPopulator
	{
		/// <summary>
		/// Adds this populator's pages to the dialog; GetHelpTopic picks the help topic by dialog
		/// title.
		/// </summary>
		void AddPagesTo(PropertyDialog propertyDialog);

		string GetHelpTopic(string propertyDialogTitle);
	}

	/// <summary>
	/// Passes on the handler used to show properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPropagateShowProperties
	{
		/// <summary>
		/// Passes on the handler that child controls call to show properties.
		/// </summary>
		void SetShowEventHandler(ShowPropertiesEventHandler handler);
	}

	/// <summary>
	/// Called when properties should be shown.
	/// </summary>
	internal delegate void ShowPropertiesEventHandler(object sender, ShowPropertiesEventArgs eventArgs);
}
