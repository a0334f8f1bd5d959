/*
 * Pairs a display name with a prompt type id; the name is required, while the id may be null, as
 * it is for the cache's entry meaning no prompt.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class ProcedurePromptType
	{
		private readonly string name;
		private readonly string id;

		internal ProcedurePromptType(string name, string id)
		{
			Robustness.ValidateArgumentNotNull("name", name);
			this.name = name;
			this.id = id;
		}

		public string Name
		{
			get { return name; }
		}

		public string Id
		{
			get { return id; }
		}
	}
}
