using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// The base class for user preferences. Derive from this class to create
	/// your own type of preferences. Per convention preferences are called
	/// properties, matching the name PreferenceProperty.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class PreferenceBase : DedicatedThreadAccessible
	{
		private PreferencePropertyUsingMode usingMode;

		/// <summary>
		/// Gets the top-level category.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[ApiVersion("2.0")]
		public abstract string Category { [ApiVersion("2.0")] get; }

		/// <summary>
		/// Gets the sub-category.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		[ApiVersion("2.0")]
		public abstract string SubCategory { [ApiVersion("2.0")] get; }

		private EventHandler<System.ComponentModel.PropertyChangedEventArgs> propertyChanged;

		/// <summary>
		/// Occurs when a preference value is changed.
		/// </summary>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.Unclassified, ActionModCapability.Local, "Events cannot be used in scripts.")]
		public event EventHandler<System.ComponentModel.PropertyChangedEventArgs> PropertyChanged
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.Unclassified, ActionModCapability.Local, "Events cannot be used in scripts.")]
			add
			{
				ExecuteDedicatedThreadOperation(() => propertyChanged += value);
			}

			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.Unclassified, ActionModCapability.Local, "Events cannot be used in scripts.")]
			remove
			{
				ExecuteDedicatedThreadOperation(() => propertyChanged -= value);
			}
		}

		/// <summary>
		/// Keyed by property name; AddPreference rejects a second property with the same name, so
		/// each name maps to exactly one property.
		/// </summary>
		private readonly Dictionary<string, PreferencePropertyBase> name2PropertyMap = new Dictionary<string, PreferencePropertyBase>();

		[Protected]
		internal PreferenceBase() : base(DedicatedThreadAccessible.CurrentThreadSynchronisationToken)
		{
		}

		/// <summary>
		/// Resets all of the property values to the default values defined.
		/// </summary>
		[ApiVersion("2.0")]
		public void Reset()
		{
			ExecuteDedicatedThreadOperation(() =>
				{
					foreach (PreferencePropertyBase property in name2PropertyMap.Values)
					{
						property.Reset();
					}
				});
		}

		/// <summary>
		/// Saves all the changed values.
		/// </summary>
		[ApiVersion("2.0")]
		public void Save()
		{
			ExecuteDedicatedThreadOperation(() =>
				{
					foreach (PreferencePropertyBase property in name2PropertyMap.Values)
					{
						property.Save();
					}
				});
		}

		/// <summary>
		/// Undos all the changes done since last save operation ("stale")
		/// </summary>
		[ApiVersion("2.0")]
		public void UndoChanges()
		{
			ExecuteDedicatedThreadOperation(() =>
				{
					foreach (PreferencePropertyBase property in name2PropertyMap.Values)
					{
						property.UndoChanges();
					}
				});
		}

		/// <summary>
		/// Gets a value indicating if this preference is an empty preference. A preference is
		/// regarded as empty when none of its group or user values differ from the default values.
		/// </summary>
		[ApiVersion("2.2.0")]
		public bool IsEmpty
		{
			[ApiVersion("2.2.0")]
			get
			{
				// Iterates a snapshot copy, so the check runs outside the dedicated thread
				// operation and does not see properties added during the loop.
				foreach (PreferencePropertyBase pp in AllProperties)
				{
					// Uses value equality on object values, so a boxed value equal to the
					// default counts as equal even when held in a different instance.
					if ((pp.HasGroupValue && !object.Equals(pp.GroupValue, pp.DefaultValue)) || (pp.HasUserValue && !object.Equals(pp.UserValue, pp.DefaultValue)))
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Adds a new property to the preference.
		/// </summary>
		[ApiVersion("2.0")]
		protected PreferenceProperty<T> AddPreference<T>(PreferenceProperty<T> property)
		{
			Robustness.ValidateArgumentNotNull("property", property);
			return ExecuteDedicatedThreadOperation(() =>
				{
					// Duplicate names throw rather than replace, because the existing property
					// already carries the ValueChanged subscription.
					if (name2PropertyMap.ContainsKey(property.Name))
					{
						throw new InvalidOperationException(Localization.Format("The preference with name {0} does already exist.", property.Name));
					}

					// Subscribes before adding to the map; a property change is then re-raised as
					// PropertyChanged carrying the property name.
					property.ValueChanged += preference_ValueChanged;
					name2PropertyMap.Add(property.Name, property);
					return property;
				});
		}

		/// <summary>
		/// Raises the PropertyChanged event.
		/// </summary>
		[ApiVersion("2.0")]
		protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			ExecuteDedicatedThreadOperation(() =>
				{
					if (propertyChanged != null)
					{
						propertyChanged(this, args);
					}
				});
		}

		/// <summary>
		/// Resets a value to the factory default.
		/// </summary>
		/// <param name="name">The name of the preference.</param>
		internal void Reset(string name)
		{
			// Empty or null names are rejected up front; an unknown name is silently ignored.
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			ExecuteDedicatedThreadOperation(() =>
				{
					if (name2PropertyMap.TryGetValue(name, out PreferencePropertyBase pp))
					{
						pp.Reset();
					}
				});
		}

		/// <summary>
		/// Gets all the cached preferences.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		internal IList<PreferencePropertyBase> AllProperties
		{
			get
			{
				return ExecuteDedicatedThreadOperation(() => new List<PreferencePropertyBase>(name2PropertyMap.Values));
			}
		}

		/// <summary>
		/// Gets the preference property with the specified name.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool TryGetProperty(string name, out PreferencePropertyBase property)
		{
			// Locals are used because out parameters cannot be captured by the lambda; results are
			// copied back after the operation completes.
			PreferencePropertyBase tmp = null;
			bool success = false;
			ExecuteDedicatedThreadOperation(() => success = name2PropertyMap.TryGetValue(name, out tmp));

			property = tmp;
			return success;
		}

		/// <summary>
		/// Gets or sets the using mode for all properties.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PreferencePropertyUsingMode UsingMode
		{
			get
			{
				return ExecuteDedicatedThreadOperation(() => usingMode);
			}

			set
			{
				ExecuteDedicatedThreadOperation(() =>
					{
						// The stored mode is set first so it matches what every current property
						// receives; properties added later are not updated here.
						usingMode = value;
						// AllProperties takes a copy of the values, so setting each property's
						// mode cannot disturb iteration over the map.
						foreach (PreferencePropertyBase ppb in AllProperties)
						{
							ppb.UsingMode = value;
						}
					});
			}
		}


		/// <summary>
		/// Adds a new property to the preference.
		/// </summary>
		internal PreferencePropertyBase AddPreference(PreferencePropertyBase preference)
		{
			// Unlike the generic overload, a null preference is not validated and fails on its
			// Name when accessed.
			return ExecuteDedicatedThreadOperation(() =>
				{
					if (name2PropertyMap.ContainsKey(preference.Name))
					{
						throw new InvalidOperationException(Localization.Format("The preference with name {0} does already exist.", preference.Name));
					}

					preference.ValueChanged += preference_ValueChanged;
					name2PropertyMap.Add(preference.Name, preference);
					return preference;
				});
		}

		/// <summary>
		/// Marks all properties as dirty (or not dirty).
		/// </summary>
		/// <param name="dirty">True to mark properties as dirty, False to clear the dirty flag.</param>
		[DoNotUseOutsideAssembly]
		internal void SetAllDirty(bool dirty)
		{
			ExecuteDedicatedThreadOperation(() =>
				{
					foreach (PreferencePropertyBase ppv in name2PropertyMap.Values)
					{
						ppv.Dirty = dirty;
					}
				});
		}

		[DoNotUseOutsideAssembly]
		internal PreferenceBase GetAdministrationCopy()
		{
			return ExecuteDedicatedThreadOperation(() =>
				{
					// Requires a parameterless constructor, which may be non-public; the copy
					// starts with fresh properties and none of this instance's values.
					var pb = (PreferenceBase)Activator.CreateInstance(this.GetType(), true);
					pb.UsingMode = PreferencePropertyUsingMode.Administration;
					return pb;
				});
		}

		private void preference_ValueChanged(object sender, EventArgs e)
		{
			// Senders that are not PreferencePropertyBase raise no event.
			PreferencePropertyBase p = sender as PreferencePropertyBase;
			if (p != null)
			{
				OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(p.Name));
			}
		}
	}
}
