/*
 * Provides a read-only override that forwards reads to a property container computed from the
 * owner node. It returns null when no container exists or the name is missing, and GetProperty in
 * the container treats null as a cue to try the next backup. It declares no dependencies through
 * the never-trigger, and writes throw.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
	[DoNotUseOutsideAssembly]
	internal sealed class ImmutableBackupContainerOverride : DataPropertyOverride
	{
		private readonly StatelessPropertyComputer<IDataPropertiesAccessor> containerComputer;

		public ImmutableBackupContainerOverride(StatelessPropertyComputer<IDataPropertiesAccessor> immutableContainerComputer)
		{
			this.containerComputer = immutableContainerComputer;
		}

		public override StatelessDependencyDeclarer DependencyDeclarer
		{
			get { return Trigger.StatelessNeverTrigger; }
		}

		public override bool IsReadOnly
		{
			get { return true; }
		}

		public override object GetValue(string propertyName, DocumentNode owner)
		{
			IDataPropertiesAccessor container = containerComputer(owner);
			if (container != null && container.PropertyExists(propertyName))
				return container.GetProperty(propertyName);
			return null;
		}

		public override void SetValue(string propertyName, object value, DocumentNode owner)
		{
			throw ExceptionHelper.InvalidOperation("A backup container is meant to be immutable");
		}
	}
}
