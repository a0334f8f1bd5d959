using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Allows raw access to all available tools.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class Toolbox
	{
		private ToolRegistry toolRegistry;

		[DoNotUseOutsideAssemblyAttribute]
		internal Toolbox(ToolRegistry toolRegistry)
		{
			Robustness.ValidateArgumentNotNull("toolRegistry", toolRegistry);

			this.toolRegistry = toolRegistry;
		}

		/// <summary>
		/// Checks if a tool is registered.
		/// </summary>
		/// <typeparam name="T">Type of the tool.</typeparam>
		/// <returns>True if the tool is defined.</returns>
		[ApiVersion("2.0")]
		public bool Contains<T>() where T : Tool
		{
			T foundTool;
			// The out value is discarded; only registration matters.
			return TryGetTool(out foundTool);
		}

		/// <summary>
		/// Gets a tool, usually for the purpose of executing or checking the status of a standard tool.
		/// </summary>
		/// <typeparam name="T">Type of the tool.</typeparam>
		/// <param name="tool">The tool to get.</param>
		/// <returns>True if the tool is registered.</returns>
		[ApiVersion("2.0")]
		public bool TryGetTool<T>(out T tool) where T : Tool
		{
			// Lookup is by exact type, so a subclass of T registered under its own type is not
			// found.
			tool = toolRegistry.Lookup<T>();

			return tool != null;
		}

		internal bool TryGetTool(string classFullName, out Tool tool)
		{
			// Linear scan by full type name; the first match wins.
			foreach (var candidate in toolRegistry.AllTools)
			{
				if (candidate.GetType().FullName == classFullName)
				{
					tool = candidate;
					return true;
				}
			}

			tool = null;
			return false;
		}
	}
}
