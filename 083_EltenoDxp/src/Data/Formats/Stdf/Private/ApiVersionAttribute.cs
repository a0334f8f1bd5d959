using System;

namespace Elteno.Dxp.Data.Formats.Stdf.Private {
	/// <summary>
	/// This attribute is used to document the API version of the annotated element.
	/// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	internal sealed class ApiVersionAttribute : Attribute {
		/// <summary>
		/// The version string is stored as given and is not parsed or validated. The attribute is
		/// allowed once per element.
		/// </summary>
		readonly string version;

		internal ApiVersionAttribute(string version) {
			this.version = version;
		}

		internal string Version {
			get {
				return version;
			}
		}
	}
}
