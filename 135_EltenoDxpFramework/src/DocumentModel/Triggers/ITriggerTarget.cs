using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.Triggers
{
	/// <summary>
	/// Marks an object that can be the target of an unfolded trigger: the unfold manager keys its
	/// entries by target and declarer, and hands the target to the trigger action.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ITriggerTarget
	{
	}
}
