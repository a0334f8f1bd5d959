using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Represents a <see cref="PreferenceProperty{T}">preference property</see> for internal use.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class PreferencePropertyBase : DedicatedThreadAccessible
	{
		/// <summary>
		/// Name and version are checked non-empty in the constructor and never change afterwards.
		/// </summary>
		readonly string name;
		readonly string version;

		/// <summary>
		/// Snapshot taken on the first change after a save, so that UndoChanges can restore it;
		/// the SnapshotHeld flags tell whether a snapshot is held.
		/// </summary>
		object oldUserValue;
		bool oldHasUserValue;
		bool userSnapshotHeld;

		object oldGroupValue;
		bool oldHasGroupValue;
		bool groupSnapshotHeld;

		readonly Type valueType;

		PreferencePropertyUsingMode usingMode;
		readonly PreferenceUsage usage;

		object userValue;
		object groupVal;
		readonly object minimum;
		readonly object maximum;
		readonly bool hasMinimum;
		readonly bool hasMaximum;
		object defaultValue ;
		bool hasDefaultValue;
		bool hasUserValue;
		bool hasGroupValue;
		readonly PreferencePersistenceScope persistenceScope;
		EventHandler valueChanged;
		bool ignoreUserValue;

		/// <summary>
		/// One flag covers both modes, and it is cleared by Save, by the Dirty setter and by
		/// UndoChanges.
		/// </summary>
		bool dirty;

		/// <summary>
		/// Filled in lazily from the CobrandingService and then kept; a null result is asked for
		/// again on the next read.
		/// </summary>
		object cobrandingValue;

		/// <summary>
		/// Gets a value indicating whether the preference property can have a user value.
		/// The user value is the actively set value representing the users preference.
		/// </summary>
		[ApiVersion("2.0")]
		public PreferenceUsage Usage
		{
			[ApiVersion("2.0")]
			get
			{
				return usage;
			}
		}
		
		/// <summary>
		/// Gets the type of the value for the preference property.
		/// </summary>
		[ApiVersion("2.0")]
		public Type ValueType
		{
			[ApiVersion("2.0")]
			get
			{
				return valueType;
			}
		}

		/// <summary>
		/// Gets the name of the preference property.
		/// </summary>
		[ApiVersion("2.0")]
		public string Name
		{
			[ApiVersion("2.0")]
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Calls the base with the current thread's token, so every ExecuteDedicatedThreadOperation
		/// below runs against the thread that built the property.
		/// </summary>
		internal PreferencePropertyBase(Type valueType, string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, bool hasDefaultValue, object defaultValue, bool canHaveCobrandingValue = false)
			: base(CurrentThreadSynchronisationToken)
		{
			Robustness.ValidateArgumentNotNull("valueType", valueType);
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNullOrEmptyString("version", version);

			this.valueType = valueType;
			this.name = name;
			this.version = version;
			this.persistenceScope = persistenceScope;
			this.usingMode = PreferencePropertyUsingMode.Standard;
			this.usage = usage;
			this.hasDefaultValue = hasDefaultValue;
			this.defaultValue = defaultValue;
			this.CanHaveCobrandingValue = canHaveCobrandingValue;

			minimum = null;
			maximum = null;
			hasMinimum = false;
			hasMaximum = false;
		}

		/// <summary>
		/// Both bounds must be non-null, and they are always set as a pair.
		/// </summary>
		internal PreferencePropertyBase(Type valueType, string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, bool hasDefaultValue, object defaultValue, object minimum, object maximum)
			: this (valueType, name, version, persistenceScope, usage, hasDefaultValue, defaultValue)
		{
			Robustness.ValidateArgumentNotNull("minimum", minimum);
			Robustness.ValidateArgumentNotNull("maximum", maximum);

			this.minimum = minimum;
			this.maximum = maximum;
			this.hasMinimum = true;
			this.hasMaximum = true;
		}

		/// <summary>
		/// Resets the user value to its default value.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Reset")]
		[ApiVersion("2.0")]
		public void Reset()
		{
			// In administration mode only the group value is cleared, and otherwise only the user
			// value. A snapshot is taken only when none is pending, so a later undo still goes
			// back to the last saved state.
			ExecuteDedicatedThreadOperation(delegate()
			{
				if (this.usingMode == PreferencePropertyUsingMode.Administration)
				{
					if (!HasGroupValue)
						return;

					// The snapshot is taken only when none is held, even if the saved value was null.
					if (!groupSnapshotHeld)
					{
						oldGroupValue = groupVal;
						oldHasGroupValue = hasGroupValue;
						groupSnapshotHeld = true;
					}
			
					this.groupVal = null;
					this.hasGroupValue = false;

					dirty = true;
				}
				else
				{
					if (!HasUserValue)
						return;

					if (!userSnapshotHeld)
					{
						oldUserValue = userValue;
						oldHasUserValue = hasUserValue;
						userSnapshotHeld = true;
					}

					this.userValue = null;
					this.hasUserValue = false;

					dirty = true;
				}
			});
		}

		/// <summary>
		/// Undoes the changes made to the group value and the user value since the last save.
		/// </summary>
		[ApiVersion("2.0")]
		public void UndoChanges()
		{
			// This does nothing unless dirty. It restores the snapshot for the current mode and
			// then drops it.
			ExecuteDedicatedThreadOperation(delegate()
			{
				if (this.usingMode == PreferencePropertyUsingMode.Administration)
				{
					if (dirty)
					{
						this.groupVal = oldGroupValue;
						this.hasGroupValue = oldHasGroupValue;
						oldGroupValue = null;
						groupSnapshotHeld = false;
						dirty = false;
					}
				}
				else
				{
					if (dirty)
					{
						this.userValue = oldUserValue;
						this.hasUserValue = oldHasUserValue;
						oldUserValue = null;
						userSnapshotHeld = false;
						dirty = false;
					}
				}
			});
		}

		/// <summary>
		/// Gets the diagnostics value, i e the user value if it exists, else the group value, the cobranding value or the default value
		/// </summary>
		internal object DiagnosticsValue
		{
			get
			{
				return ExecuteDedicatedThreadOperation(delegate
				{
					// The order of precedence is user, group, cobranding, then default. A user
					// value hidden by IgnoreUserValue is skipped.
					if(HasUserValue)
						return UserValue;
					else if(HasGroupValue)
						return GroupValue;
					else if(CanHaveCobrandingValue && CobrandingValue != null)
						return CobrandingValue;
					else if(HasDefaultValue)
						return DefaultValue;
					return null;
				});
			}
		}
		/// <summary>
		/// Gets and sets the group value of the preference property.
		/// </summary>
		internal object GroupValue
		{
			get
			{
				return ExecuteDedicatedThreadOperation(delegate()
				{
					return this.groupVal;
				});
			}
			[DoNotUseOutsideAssembly]
			set
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					// A GroupOnly property ignores this setter. Out-of-range values are dropped
					// silently, but null is allowed and clears hasGroupValue.
					if(this.Usage == PreferenceUsage.GroupOnly)
						return;
					//if the value isn't valid for the property, return
					//if the value is null then we allow that nonetheless
					if (IsValueGreaterOrEqualToMinimum(value) && IsValueLessThanOrEqualToMaximum(value))
					{
						this.groupVal = value;
						this.hasGroupValue = value != null;
					}
				});
			}
		}

		/// <summary>
		/// Gets a value indicating whether this preference property should be visible in the UI.
		/// </summary>
		internal virtual bool Visible
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Gets whether the preference has the ability to hold a ContentProvider configured value.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool CanHaveCobrandingValue
		{
			get;
		}

		/// <summary>
		/// Gets and sets the value of the perference property from a cobranding configuration.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal object CobrandingValue
		{
			get
			{
				return ExecuteDedicatedThreadOperation(delegate()
				{
					if (cobrandingValue != null)
						return cobrandingValue;

					// Reading this with no CobrandingService registered gives null, and the value
					// is not cached.
					CobrandingService service = AnalysisServices.GetService<CobrandingService>();
					if (service == null)
						return null;

					cobrandingValue = service.GetPreference(name, valueType);
					return cobrandingValue;
				});
			}
		}

		internal void SetGroupValue(object value)
		{
			// This does nothing outside administration mode. Out-of-range values throw here rather
			// than being ignored.
			ExecuteDedicatedThreadOperation(delegate()
			{
				if (this.usingMode == PreferencePropertyUsingMode.Administration)
				{
					if (!IsValueGreaterOrEqualToMinimum(value))
						throw new ArgumentException(Localization.Format(Resources.PreferencePropertyMinimumValueExceeded, Minimum.ToString()));

					if (!IsValueLessThanOrEqualToMaximum(value))
						throw new ArgumentException(Localization.Format(Resources.PreferencePropertyMaximumValueExceeded, Maximum.ToString()));

					// Null clears through Reset, which records the snapshot and sets dirty.
					if (value == null)
					{
						if (hasGroupValue == false)
							return;
						Reset();
						return;
					}

					// An equal value leaves dirty and the snapshot untouched.
					if (hasGroupValue == true && object.Equals(value, groupVal))
						return;

					if (!groupSnapshotHeld)
					{
						oldGroupValue = groupVal;
						oldHasGroupValue = hasGroupValue;
						groupSnapshotHeld = true;
					}

					groupVal = value;
					hasGroupValue = value != null;
					dirty = true;
				}
			});
		}
		
		[DoNotUseOutsideAssembly]
		internal virtual void OnValueChanged(EventArgs args)
		{
			ExecuteDedicatedThreadOperation(delegate()
			{
				if (valueChanged != null)
				{
					valueChanged.Invoke(this, args);
				}
			});
		}
		
		[DoNotUseOutsideAssembly]
		internal bool IsValueGreaterOrEqualToMinimum(object value)
		{
			return ExecuteDedicatedThreadOperation(delegate
			{
				// Values that are not IComparable, null included, always pass. CompareTo needs the
				// minimum to be of the same type, or it may throw.
				IComparable comparable = value as IComparable;
				if (comparable != null && this.HasMinimum && comparable.CompareTo(this.Minimum) < 0)
					return false;
				return true;
			});
		}

		/// <summary>
		/// Returns true if the given value is less than or equal to the maximum value for this preference. Includes the case when it is equal to the maximum value.
		/// </summary>
		/// <param name="value">The value to compare against the maximum value</param>
		/// <returns>True if the given value does not exceed the maximum value of this preference</returns>
		[DoNotUseOutsideAssembly]
		internal bool IsValueLessThanOrEqualToMaximum(object value)
		{
			return ExecuteDedicatedThreadOperation(delegate
			{
				IComparable comparable = value as IComparable;
				if (comparable != null && this.HasMaximum && comparable.CompareTo(this.Maximum) > 0)
					return false;
				return true;
			});
		}

		/// <summary>
		/// Occurs whenever the value of the preference property changes.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal event EventHandler ValueChanged
		{
			add
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					valueChanged += value;
				});
			}
			remove
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					valueChanged -= value;
				});
			}
		}

		/// <summary>
		/// Gets the maximum value of the <see cref="PreferenceProperty{T}">preference property</see>.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal object Maximum
		{
			get
			{
				return maximum;
			}
		}

		/// <summary>
		/// Gets the minimum value of the <see cref="PreferenceProperty{T}">preference property</see>.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal object Minimum
		{
			get
			{
				return minimum;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the preference property has a maximum value.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool HasMaximum
		{
			get
			{
				return hasMaximum;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the preference property has a minimum value.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool HasMinimum
		{
			get
			{
				return hasMinimum;
			}
		}

		/// <summary>
		/// Gets and sets whether the preference property has a default value.
		/// </summary>
		internal bool HasDefaultValue
		{
			get
			{
				return ExecuteDedicatedThreadOperation(delegate()
				{
					return this.hasDefaultValue;
				});
			}
			set
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					hasDefaultValue = value;
				});
			}
		}

		/// <summary>
		/// Gets and sets the default value of the <see cref="PreferenceProperty{T}">preference property</see>.
		/// </summary>
		internal object DefaultValue
		{
			get
			{
				return ExecuteDedicatedThreadOperation(delegate()
				{
					return defaultValue;
				});
			}
			set
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					defaultValue = value;
				});
			}
		}

		/// <summary>
		/// Gets and sets a value indicating whether the preference property is currently used as though it were an administration preference property.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PreferencePropertyUsingMode UsingMode
		{
			get
			{
				return ExecuteDedicatedThreadOperation(delegate()
				{
					return usingMode;
				});
			}
			set
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					usingMode = value;
				});
			}
		}

		/// <summary>
		/// Saves the user value of the <see cref="PreferenceProperty{T}">preference property</see>.
		/// </summary>
		internal void Save()
		{
			ExecuteDedicatedThreadOperation(delegate()
			{
				if (usingMode == PreferencePropertyUsingMode.Standard)
				{
					// In administration mode Save leaves dirty set, so a group change stays
					// pending here.
					Dirty = false;
				}
			});
		}

		/// <summary>
		/// Sets the user value without triggering the <see cref="ValueChanged"/> event.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void SetUserValueWithoutEvent(object userValue)
		{
			ExecuteDedicatedThreadOperation(delegate()
			{
				if (IsValueGreaterOrEqualToMinimum(userValue) && IsValueLessThanOrEqualToMaximum(userValue))
				{
					this.userValue = userValue;
					this.hasUserValue = userValue != null;
				}
			});
		}

		/// <summary>
		/// Gets or sets a value indicating whether the preference property has unsaved changes.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool Dirty
		{
			get
			{
				return ExecuteDedicatedThreadOperation(delegate()
				{
					return dirty;
				});
			}
			set
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					if (this.usingMode == PreferencePropertyUsingMode.Administration && dirty && !value)
					{
						oldGroupValue = null;
						groupSnapshotHeld = false;
					}

					// ValueChanged is raised only when a standard-mode property goes from dirty to
					// clean. The user snapshot is dropped after the handlers run, so they can
					// still see it.
					bool sendEvent = dirty && !value && usingMode != PreferencePropertyUsingMode.Administration;

					dirty = value;

					if (sendEvent)
					{
						OnValueChanged(EventArgs.Empty);
						oldUserValue = null;
						userSnapshotHeld = false;
					}
				});
			}
		}

		/// <summary>
		/// Gets the value of the <see cref="PreferencePersistenceScope"/>.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PreferencePersistenceScope PreferencePersistenceScope
		{
			get
			{
				return persistenceScope;
			}
		}

		internal bool HasUserValue
		{
			get
			{
				// While IgnoreUserValue is set, the stored user value stays but is reported as
				// absent.
				return ignoreUserValue == false && this.hasUserValue;
			}
		}

		internal bool HasGroupValue
		{
			get
			{
				return this.hasGroupValue;
			}
		}

		/// <summary>
		/// Gets the version of this preference.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal string Version
		{
			get
			{
				return version;
			}
		}

		[DoNotUseOutsideAssembly]
		internal object UserValue
		{
			get
			{
				return this.ExecuteDedicatedThreadOperation(delegate()
				{
					return this.userValue;
				});
			}

			set
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					// Setting a user value in administration mode throws instead of being ignored.
					if (this.usingMode == PreferencePropertyUsingMode.Administration)
						throw new InvalidOperationException("User value of a preference property should not be set in administration mode.");

					if (IsValueGreaterOrEqualToMinimum(value) && IsValueLessThanOrEqualToMaximum(value))
					{
						if (value == null)
						{
							if (HasUserValue == false)
								return;
							Reset();
							return;
						}

						// A value equal to the default, with no group value, is stored as a Reset
						// rather than as a user value. For example, a default of 5 and a value of
						// 5 leaves no user value.
						if (HasGroupValue == false && HasDefaultValue && object.Equals(value, defaultValue))
						{
							Reset();
							return;
						}

						// A value equal to the inherited group value is not stored as a user value
						// either.
						if (HasUserValue == false && HasGroupValue && object.Equals(value, groupVal))
						{
							return;
						}

						if(HasUserValue &&  object.Equals(userValue, value))
						{
							return;
						}

						// A snapshot is kept only for the first change after a save.
						if (!userSnapshotHeld)
						{
							oldUserValue = userValue;
							oldHasUserValue = hasUserValue;
							userSnapshotHeld = true;
						}

						userValue = value;
						hasUserValue = true;
						dirty = true;
					}
				});
			}
		}

		internal bool IgnoreUserValue
		{
			get
			{
				return ignoreUserValue;
			}

			set
			{
				// This is not run through ExecuteDedicatedThreadOperation, unlike most other
				// members.
				ignoreUserValue = value;
			}
		}
	}
}
