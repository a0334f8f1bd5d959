using System;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// The version info relating to the assembly compatibility for class, interface, delegate and property member objects. 
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	[MeansImplicitUse]
	internal sealed class ApiVersionAttribute : Attribute
	{
		/// <summary>
		/// Stored as given, with no null or format check.
		/// </summary>
		private readonly string version;

		internal string Version
		{
			get { return version; }
		}

		/// <summary>
		/// Gets or sets the release status of the member in the scripting API.
		/// </summary>
		public Elteno.Dxp.Framework.Automation.ScriptApiStatus Status { get; set; }

		/// <summary>
		/// Gets or sets a note on what the member is, for the API documentation.
		/// </summary>
		public string Description { get; set; }

		internal ApiVersionAttribute(string version)
		{
			this.version = version;
		}
	}
}
