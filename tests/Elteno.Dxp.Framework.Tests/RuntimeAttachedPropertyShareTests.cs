using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.State;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// A runtime-attached property's state turned into its shared form, as sharing a runtime
	/// property's node value does.
	/// </summary>
	public class RuntimeAttachedPropertyShareTests
	{
		private static RuntimeAttachedUndoablePropertyNodeState<string> RuntimeAttachedProperty(string value)
		{
			var previous = new NewUndoablePropertyNodeState<string> { Value = value, MutablePropertyTriggerManager = new MutablePropertyTriggerManager<string>() };
			return new RuntimeAttachedUndoablePropertyNodeState<string>(null, previous);
		}

		[Fact]
		public void TheSharedStateKeepsTheValueAndTriggerManager()
		{
			var shared = (IUndoablePropertyNodeState<string>)RuntimeAttachedProperty("Sales").CreateSharedNodeState(new SharedComponentFactory(true));

			Assert.Equal("Sales", shared.Value);
			Assert.IsType<SharedMutablePropertyTriggerManager<string>>(shared.MutablePropertyTriggerManager);
		}
	}
}
