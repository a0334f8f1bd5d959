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

		[Fact]
		public void UnsharingGivesBackTheValueAndTriggerManager()
		{
			var shared = (SharedRuntimeAttachedNodeState)RuntimeAttachedProperty("Sales").CreateSharedNodeState(new SharedComponentFactory(true));
			var runtime = (IUndoablePropertyNodeState<string>)shared.CreateRuntimeAttachedNodeState(new SharedComponentFactory(false));

			Assert.Equal("Sales", runtime.Value);
			Assert.IsType<MutablePropertyTriggerManager<string>>(runtime.MutablePropertyTriggerManager);
		}
	}
}
