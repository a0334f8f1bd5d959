/*
 * Specializes the generic data property container so that each managed property keeps its assigned
 * value in its own metadata. The base container calls the overrides to create managed properties
 * and to read and write their assigned values. Reads and writes both go through Metadata.Value,
 * and assignments never fire a trigger.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.DataProperties
{
	/// <summary>
	/// A data property container for a single owner, whose managed data properties keep
	/// their assigned values in their metadata and never trigger on assignment.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class SingleInstanceDataPropertyContainer<T> : DataPropertyContainer<T>
		where T : DocumentNode, IDataPropertyContainerOwner {

		internal SingleInstanceDataPropertyContainer(T owner) : base(owner) { 
		}

		private SingleInstanceDataPropertyContainer(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		protected override ManagedDataProperty CreateManagedDataProperty(DataPropertyRegistry propertyRegistry, string name, object assignedValue, IDependentComponent updater) {
			// The managed property is built from the registry's definition for this container's
			// property class and the given name.
			return new SingleInstanceManagedDataProperty(propertyRegistry.GetProperty(this.DataPropertyClass, name), updater);
		}

		protected override bool TryGetAssignedValue(ManagedDataProperty managedDataProperty, out object value) {
			// Always reports success, so every managed property counts as having an assigned
			// value, which is whatever the metadata holds, possibly null.
			value = managedDataProperty.Metadata.Value;
			return true;
		}

		protected override void SetAssignedValue(ManagedDataProperty managedDataProperty, object value) {
			managedDataProperty.Metadata.Value = value;
		}

		/// <summary>
		/// Adds no state of its own to the serialized data.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

		public new abstract class PropertyNames : DataPropertyContainer<T>.PropertyNames {

			protected PropertyNames() {
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {

			protected PrivatePropertyNames() {
			}
		}

		[Serializable]
		[PersistenceVersion(6, 0)]
		private sealed class SingleInstanceManagedDataProperty : ManagedDataProperty {
			internal SingleInstanceManagedDataProperty(DataProperty dataProperty, IDependentComponent updater)
				: base(dataProperty, updater) {
			}

			private SingleInstanceManagedDataProperty(SerializationInfo info, StreamingContext context)
				: base(info, context) {
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
			}

			/// <summary>
			/// Returns NeverTrigger, so assignments to these properties never fire a trigger.
			/// </summary>
			protected override Trigger GetAssignedTrigger() {
				return Trigger.NeverTrigger;
			}

			public new abstract class PropertyNames : ManagedDataProperty.PropertyNames {

				protected PropertyNames() {
				}
			}
		}
	}
}
