using System;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Marks the visibility of an API member to the users of the API.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	internal sealed class ApiVisibilityAttribute : Attribute
	{
		/// <summary>
		/// Creates the attribute for the given visibility.
		/// </summary>
		public ApiVisibilityAttribute(ApiVisibility visibility)
		{
			Visibility = visibility;
		}

		/// <summary>
		/// Gets the visibility of the marked member.
		/// </summary>
		public ApiVisibility Visibility { get; }
	}
}
