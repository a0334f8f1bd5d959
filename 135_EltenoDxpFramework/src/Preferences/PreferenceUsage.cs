using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// The usage of a preference. Determines which administration page a preference is shown within.
	/// 
	/// By default,a preference is a user preference (Preferenceusage.SingleUser).
	/// </summary>
    [ApiVersion("2.0")]
    public enum PreferenceUsage
	{
		/// <summary>
		/// The preference will be only applicable to single user.
		/// </summary>
	    [ApiVersion("2.0")]
		SingleUser = 0,
		/// <summary>
		/// The preference will be applicable to user groups.
		/// 
        /// IMPORTANT: Do not use this in EltenoServer environment. 
        /// EltenoServer does not support this, and will lead to problems. 
        /// Settings of this type will be ignored by EltenoServer, and the 
        /// memory used to cache these preferences will outlive the request, 
        /// leading to a memory leak.
		/// </summary>
        [ApiVersion("2.0")]
        UserGroup = 1,
		/// <summary>
		/// The preference has only a group value; setting a user value is ignored.
		/// </summary>
		[DoNotUseOutsideAssembly]
		GroupOnly = 2,
		/// <summary>
		/// The preference has only a user value; administration removes any group value.
		/// </summary>
		[DoNotUseOutsideAssembly]
		UserOnly = 3,
		/// <summary>
		/// The preference is kept on this computer only and never taken from the server.
		/// </summary>
		[DoNotUseOutsideAssembly]
		UserLocal = 4,
		/// <summary>
		/// The preference is not shown for editing in the administration.
		/// </summary>
		[DoNotUseOutsideAssembly]
		NotEditable = 5,
		/// <summary>Shown but not editable: another name of <see cref="NotEditable"/>.</summary>
		[DoNotUseOutsideAssembly]
		ReadOnly = NotEditable,
		/// <summary>
		/// The preference is read by the client tools, such as the automation job builder.
		/// </summary>
		ClientPreference = 6
	}
}
