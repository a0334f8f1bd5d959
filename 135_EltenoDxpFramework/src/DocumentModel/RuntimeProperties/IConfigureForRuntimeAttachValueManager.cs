using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// Restricted to this assembly. Lets runtime attached values choose where their triggers live
	/// in the tree.
	/// </summary>
	[DoNotUseOutsideAssembly]
	interface IConfigureForRuntimeAttachValueManager
	{
		/// <summary>
		/// Insert trigger in the optimal place in the document tree.
		///
		/// Optimal here both means for available API and execution performance.
		/// This may in a few cases be different from trigger.Declarer.Node.RootOwner.
		/// </summary>
		/// <param name="trigger">Trigger to insert. This trigger is started.</param>
		void SetUpTrigger(Trigger trigger);
	}
}
