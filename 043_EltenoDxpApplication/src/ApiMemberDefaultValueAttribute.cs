using System;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Documents the default value of an API member, as text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	internal sealed class ApiMemberDefaultValueAttribute : Attribute
	{
		/// <summary>
		/// Creates the attribute with the default value as text.
		/// </summary>
		public ApiMemberDefaultValueAttribute(string defaultValue)
		{
			DefaultValue = defaultValue;
		}

		/// <summary>
		/// Gets the default value, as text.
		/// </summary>
		public string DefaultValue { get; }
	}
}
