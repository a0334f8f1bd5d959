namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// The API versions given to <see cref="ApiVersionAttribute"/>, by the release that introduced the member.
	/// </summary>
	internal static class ApiVersions
	{
		/// <summary>API version 2.0.</summary>
		public const string V20 = "2.0";

		/// <summary>API version 2.0.</summary>
		public const string V2_0 = V20;

		/// <summary>API version 2.0.</summary>
		public const string Version20 = V20;

		/// <summary>API version 2.1.0.</summary>
		public const string Version210 = "2.1.0";

		/// <summary>API version 3.1.0.</summary>
		public const string Version310 = "3.1.0";

		/// <summary>API version 3.2.0.</summary>
		public const string Version320 = "3.2.0";

		/// <summary>API version 3.3.0.</summary>
		public const string V3_3_0 = "3.3.0";

		/// <summary>API version 4.0.0.</summary>
		public const string V4_0_0 = "4.0.0";

		/// <summary>API version 10.1.0.</summary>
		public const string Version1010 = "10.1.0";

		/// <summary>API version 10.10.0.</summary>
		public const string Version10100 = "10.10.0";

		/// <summary>API version 11.3.0.</summary>
		public const string Version1130 = "11.3.0";

		/// <summary>API version 12.5.0.</summary>
		public const string Version1250 = "12.5.0";
	}
}
