/*
 * Per-instance variant of the assignable runtime property value manager that keeps its own
 * user-modification manager, created lazily on first request.
 */
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
	[DoNotUseOutsideAssembly]
	internal class NonSharedAssignableRuntimePropertyValueManager<T> : AssignableRuntimePropertyValueManager<T> {
		AssignableRuntimePropertyUserModificationManager assignableRuntimePropertyUserModificationManager;

		public NonSharedAssignableRuntimePropertyValueManager(PropertyName propertyName, DocumentNode owner, NonSharedAssignableRuntimePropertyValue<T> runtimePropertyValue) : base(propertyName, owner, runtimePropertyValue) {
			this.assignableRuntimePropertyUserModificationManager = null;
		}

		/// <summary>
		/// When copying from another manager, this instance's own user-modification manager still
		/// starts out null and is created on demand.
		/// </summary>
		public NonSharedAssignableRuntimePropertyValueManager(AssignableRuntimePropertyValueManager<T> other, SharedComponentFactory sharedComponentFactory) : base(other, sharedComponentFactory) {
			this.assignableRuntimePropertyUserModificationManager = null;
		}

		protected override AssignableRuntimePropertyUserModificationManager GetOrCreateAssignableRuntimePropertyUserModificationManager() {
			// Created once and then reused, so every later call returns the same instance.
			if(assignableRuntimePropertyUserModificationManager == null) {
				this.assignableRuntimePropertyUserModificationManager = new AssignableRuntimePropertyUserModificationManager();
			}

			return assignableRuntimePropertyUserModificationManager;
		}
	}
}
