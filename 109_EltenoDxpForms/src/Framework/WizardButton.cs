namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// The buttons of a wizard.
	/// </summary>
	internal enum WizardButton
	{
		/// <summary>
		/// Values are fixed from 0 to 4.
		/// </summary>
		Help = 0,
		Back = 1,
		Next = 2,
		Finish = 3,
		Cancel = 4
	}

	/// <summary>
	/// The wizard buttons that trigger validation.
	/// </summary>
	internal enum WizardValidationButton
	{
		/// <summary>
		/// Only Back, Next and Finish trigger validation; Help and Cancel do not.
		/// </summary>
		Back = 0,
		Next = 1,
		Finish = 2
	}
}
