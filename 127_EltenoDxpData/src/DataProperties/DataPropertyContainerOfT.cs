/*
 * Keeps, for one owning document node, a dictionary of managed data properties and resolves
 * property reads and writes against it in a layered order. Reads try the owner's value overrides,
 * then values assigned in the dictionary, then default overrides, then backup containers, and
 * finally the registry default. Writes go to a matching value override, or else to a managed
 * property that is created on first use. The owner reference, the dictionary and a boolean flag
 * are undoable properties. Flipping the flag when a new entry is added, together with a subtree
 * trigger on managed property values, forms the trigger for assigned values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
	/// <summary>
	/// T is the owning node, which supplies the data property class, the identifier and the
	/// override tables that every read and write consults first.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal abstract class DataPropertyContainer<T> : DataPropertyContainer where T : DocumentNode, IDataPropertyContainerOwner
	{
		/// <summary>
		/// Names of managed properties should preferably be stated with a constant whenever possible.
		/// </summary>
		public abstract class PropertyNames : DataPropertyContainer.PropertyNames
		{
			/// <summary>
			/// Arbitrary construction is not supported.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Names of managed properties should preferably be stated with a constant whenever possible.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Arbitrary construction is not supported.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Keys under which the three undoable fields are created, serialized and watched by
			/// triggers.
			/// </summary>
			public static readonly PropertyName Owner = CreatePropertyName("Owner");
			public static readonly PropertyName ListenableProperties = CreatePropertyName("ListenableProperties");
			public static readonly PropertyName AssignedTriggerDummy = CreatePropertyName("AssignedTriggerDummy");
		}

		private readonly UndoableCrossReferenceProperty<T> owner;
		/// <summary>
		/// Keys are lower-cased with the invariant culture before every lookup and insert in this
		/// class, so names that differ only in case share one entry.
		/// </summary>
		private readonly UndoableDictionary<string, ManagedDataProperty> listenableProperties;
		/// <summary>
		/// Its value carries no meaning; only its changes matter, because GetAssignedTrigger
		/// listens to this property.
		/// </summary>
		private readonly UndoableProperty<bool> assignedTriggerDummy;

		/// <summary>
		/// The dictionary starts empty and the flag starts false.
		/// </summary>
		protected DataPropertyContainer(T owner)
		{
			CreateProperty(PrivatePropertyNames.Owner, out this.owner, owner);
			CreateProperty<string, ManagedDataProperty>(PrivatePropertyNames.ListenableProperties, out this.listenableProperties);
			CreateProperty(PrivatePropertyNames.AssignedTriggerDummy, out this.assignedTriggerDummy, false);
		}

		protected DataPropertyContainer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.Owner, out owner);
			DeserializeProperty(info, context, PrivatePropertyNames.ListenableProperties, out listenableProperties);
			// The flag is not written in a persistence context (see GetObjectData), so loading
			// recreates it as false; other contexts read the stored value back.
			if (context.State == StreamingContextStates.Persistence)
				CreateProperty(PrivatePropertyNames.AssignedTriggerDummy, out assignedTriggerDummy, false);
			else
				DeserializeProperty(info, context, PrivatePropertyNames.AssignedTriggerDummy, out assignedTriggerDummy);
		}

		/// <summary>
		/// These overrides forward to the owner read from the cross-reference property.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal sealed override DataPropertyClass DataPropertyClass
		{
			get { return Owner.DataPropertyClass; }
		}

		[DoNotUseOutsideAssembly]
		internal sealed override System.Guid OwnerIdentifier
		{
			get { return Owner.OwnerIdentifier; }
		}

		protected sealed override IDataPropertyContainerOwner OwnerContext
		{
			get { return Owner; }
		}

		protected sealed override DocumentNode OwnerNode
		{
			get { return Owner; }
		}

		private T Owner
		{
			get { return owner.Value; }
		}

		public sealed override void SetProperty(DataPropertyRegistry propertyRegistry, string name, object value)
		{
			IDataPropertyContainerOwner context = this.Owner;
			// Validation runs before the transaction is opened, ahead of any change.
			propertyRegistry.ValidateSetProperty(context.DataPropertyClass, name, value);

			InternalTransaction(delegate()
			{
				DataPropertyOverride overrider;
				// A value override takes precedence, and the managed dictionary is left untouched.
				if (context.Overrides.ValueOverrides.TryGetValue(name.ToLowerInvariant(), out overrider))
				{
					overrider.SetValue(name, value, Owner);
				}
				else
				{
					ManagedDataProperty managedDataProperty;
					if (listenableProperties.TryGetValue(name.ToLowerInvariant(), out managedDataProperty))
					{
						SetAssignedValue(managedDataProperty, value);
					}
					else
					{
						// A new entry is created with no assigned value and then set. Toggling the
						// flag tells listeners of the assigned trigger that an assignment was
						// added, while changes to existing entries reach them through the subtree
						// trigger on Value.
						managedDataProperty = CreateManagedDataProperty(propertyRegistry, name, null, null);
						listenableProperties.Add(name.ToLowerInvariant(), managedDataProperty);
						SetAssignedValue(managedDataProperty, value);
						assignedTriggerDummy.Value = !assignedTriggerDummy.Value;
					}
				}
			});
		}

		/// <summary>
		/// assignedValue is non-null only when CreateManagedProperties seeds old values, and
		/// updater is non-null only when GetManagedDataProperty supplies one.
		/// </summary>
		protected abstract ManagedDataProperty CreateManagedDataProperty(DataPropertyRegistry propertyRegistry, string name, object assignedValue, IDependentComponent updater);
		protected abstract void SetAssignedValue(ManagedDataProperty managedDataProperty, object value);

		/// <summary>
		/// A value override counts as assigned. Without an override or a dictionary entry the
		/// method returns false with null; with an entry, the subclass decides.
		/// </summary>
		public override bool TryGetAssignedPropertyValue(string name, out object value)
		{
			T owner = Owner;
			DataPropertyOverride overrider;
			if (owner.Overrides.ValueOverrides.TryGetValue(name.ToLowerInvariant(), out overrider))
			{
				value = overrider.GetValue(name, owner);
				return true;
			}
			else
			{
				ManagedDataProperty managedDataProperty;
				if (listenableProperties.TryGetValue(name.ToLowerInvariant(), out managedDataProperty))
				{
					return TryGetAssignedValue(managedDataProperty, out value);
				}
			}
			value = null;
			return false;
		}

		protected abstract bool TryGetAssignedValue(ManagedDataProperty managedDataProperty, out object value);

		public sealed override object GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			object value;
			T owner = Owner;
			DataPropertyOverride overrider;
			// Value overrides are checked before the registration test, so an override answers
			// even for a name the registry does not know.
			if (owner.Overrides.ValueOverrides.TryGetValue(name.ToLowerInvariant(), out overrider))
			{
				return overrider.GetValue(name, owner);
			}
			else if (!PropertyExists(propertyRegistry, name))
			{
				// For an unregistered name, a column owner gets null and other owners get an
				// argument exception.
				if (owner.DataPropertyClass == DataPropertyClass.Column)
				{
					return null;
				}
				else
				{
					throw ExceptionHelper.Argument("{0} is not a registered data property.", name);
				}
			}
			else
			{
				ManagedDataProperty managedDataProperty;
				if (listenableProperties.TryGetValue(name.ToLowerInvariant(), out managedDataProperty) && TryGetAssignedValue(managedDataProperty, out value))
				{
					return value;
				}
				else if (owner.Overrides.DefaultOverrides.TryGetValue(name.ToLowerInvariant(), out overrider))
				{
					return overrider.GetValue(name, Owner);
				}
				else
				{
					// Example: a registered name with no assigned value and no default override
					// tries each backup container in order; the first non-null value wins, and if
					// all are null the registry default is returned.
					foreach (ImmutableBackupContainerOverride backupOverride in owner.Overrides.DefaultBackupContainers)
					{
						value = backupOverride.GetValue(name, Owner);
						if (value != null)
							return value;
					}
					// The concrete registry has a direct value lookup; any other registry goes
					// through the property object.
					DataPropertyRegistry registry = propertyRegistry as DataPropertyRegistry;
					if (registry != null)
					{
						return registry.GetPropertyValue(owner.DataPropertyClass, name);
					}
					else
					{
						return propertyRegistry.GetProperty(owner.DataPropertyClass, name).Value;
					}
				}
			}
		}

		/// <summary>
		/// This tests registration for the owner's class, not whether a value is assigned; the name
		/// is passed without lower-casing.
		/// </summary>
		public sealed override bool PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			T owner = Owner;
			return (propertyRegistry.ContainsProperty(owner.DataPropertyClass, name));
		}

		public override bool TryGetManagedDataProperty(string name, out ManagedDataProperty managedDataProperty)
		{
			return listenableProperties.TryGetValue(name.ToLowerInvariant(), out managedDataProperty);
		}

		/// <summary>
		/// A missing entry is created inside a transaction, using the registry from the DataManager
		/// service, with the updater attached at creation. An existing entry gets the updater added
		/// as a dependency. Unlike SetProperty, the flag is not toggled here.
		/// </summary>
		public sealed override ManagedDataProperty GetManagedDataProperty<TUpdater>(string name, TUpdater updater)
		{
			ManagedDataProperty managedDataProperty;
			if (!listenableProperties.TryGetValue(name.ToLowerInvariant(), out managedDataProperty))
			{
				InternalTransaction(delegate()
				{
					DataPropertyRegistry propertyRegistry = Context.GetService<DataManager>().Properties;
					managedDataProperty = CreateManagedDataProperty(propertyRegistry, name, null, updater);
					listenableProperties.Add(name.ToLowerInvariant(), managedDataProperty);
				});
			}
			else if (updater != null)
			{
				managedDataProperty.AddDependency(updater);
			}
			return managedDataProperty;
		}

		/// <summary>
		/// Keys from oldAssigned are added lower-cased, and a duplicate key makes Add fail inside
		/// the transaction.
		/// </summary>
		protected void CreateManagedProperties(DataPropertyRegistry propertyRegistry, IEnumerable<KeyValuePair<string, object>> oldAssigned)
		{
			// Every managed property is seeded with its old value, and all of them are added in
			// one transaction.
			InternalTransaction(delegate()
			{
				foreach (KeyValuePair<string, object> pair in oldAssigned)
				{
					ManagedDataProperty otherMdp = CreateManagedDataProperty(propertyRegistry, pair.Key, pair.Value, null);
					listenableProperties.Add(pair.Key.ToLowerInvariant(), otherMdp);
				}
			});
		}
		
		/// <summary>
		/// Unlike CreateManagedProperties, this runs without a transaction, skips names that are
		/// not registered for this class and skips names already present, so duplicates do not
		/// fail.
		/// </summary>
		protected void Pre60CompatibilityCreateManagedProperties(DataPropertyRegistry propertyRegistry, IEnumerable<KeyValuePair<string, object>> oldAssigned)
		{
			foreach (KeyValuePair<string, object> pair in oldAssigned)
			{
				if (propertyRegistry.ContainsProperty(DataPropertyClass, pair.Key))
				{
					if (!listenableProperties.ContainsKey(pair.Key.ToLowerInvariant()))
					{
						ManagedDataProperty otherMdp = CreateManagedDataProperty(propertyRegistry, pair.Key, pair.Value, null);
						listenableProperties.Add(pair.Key.ToLowerInvariant(), otherMdp);
					}
				}
			}
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
			// DataPropertyRemoved runs without a view whenever the DataProperty property of any
			// ManagedDataProperty below this node changes.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, DataPropertyRemoved, Trigger.CreateSubTreeTrigger(this, typeof(ManagedDataProperty), ManagedDataProperty.PropertyNames.DataProperty));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.owner);
			SerializeProperty(info, context, this.listenableProperties);
			// The condition must match the deserialization constructor, which recreates the flag
			// in a persistence context instead of reading it.
			if (context.State != StreamingContextStates.Persistence)
				SerializeProperty(info, context, this.assignedTriggerDummy);
		}

		protected sealed override Trigger GetAssignedTrigger()
		{
			// Fires on an added entry (the toggled flag) or on a changed Value of any managed
			// property below this node.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.AssignedTriggerDummy),
					Trigger.CreateSubTreeTrigger(this, typeof(ManagedDataProperty), ManagedDataProperty.PropertyNames.Value));
		}

		/// <summary>
		/// The snapshot has lower-cased keys and leaves out entries that have no assigned value.
		/// </summary>
		protected IDictionary<string, object> GetAssignedManagedProperties()
		{
			ImmutableDictionaryBuilder<string, object> builder = new ImmutableDictionaryBuilder<string, object>();
			foreach (KeyValuePair<string, ManagedDataProperty> pair in listenableProperties)
			{
				object value;
				if (TryGetAssignedValue(pair.Value, out value))
				{
					builder.Add(pair.Key, value);
				}
			}
			return builder.Build();
		}

		/// <summary>
		/// Atempts to retrieve a managed data property registered in this implementor.
		/// </summary>
		protected bool TryGetExistingManagedDataProperty(string propertyName, out ManagedDataProperty property)
		{
			return this.listenableProperties.TryGetValue(propertyName.ToLowerInvariant(), out property);
		}

		/// <summary>
		/// An entry without metadata is found by reference in the dictionary and removed under its
		/// key.
		/// </summary>
		private void DataPropertyRemoved(DocumentNode node, PropertyName propertyName)
		{
			ManagedDataProperty mdp = (ManagedDataProperty)node;
			if (mdp.Metadata != null)
			{
				// This seems so odd and wrong, but we need to fool the dependency engine to keep the ManagedProperty, even though it has no dependendents.
				return;
			}
			string key = string.Empty;
			foreach (KeyValuePair<string, ManagedDataProperty> pair in this.listenableProperties)
			{
				if (pair.Value == mdp)
				{
					key = (string)pair.Key;
					break;
				}
			}
			this.listenableProperties.Remove(key);
		}
	}
}
