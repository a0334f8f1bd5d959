namespace Elteno.Dxp.Framework.Preferences.Administration
{
	/// <summary>
	/// The code of the administration fault
	/// </summary>
	internal enum PreferenceAdministrationExceptionFaultCode
	{
		/// <summary>
		/// Code is undefined.
		/// </summary>
		Undefined,

		/// <summary>
		/// Serialization error.
		/// </summary>
		Serialization,

		/// <summary>
		/// Object exist error
		/// </summary>
		PreferenceObjectExist,

		/// <summary>
		/// The type of a settings class must be decorated with SerializableAttribute, SystemTypeSettingsClassAttribute or CustomTypeSettingsClassAttribute. 
		/// </summary>
		SettingsClassType,

		/// <summary>
		/// The type of the preference is ivalid.
		/// </summary>
		PreferenceType
	}
}
