/*
 * A typed preference setting built on PreferencePropertyBase. Reads and writes both run through
 * ExecuteDedicatedThreadOperation. The Value getter searches the stored levels in a fixed order
 * and falls back to a calculated default, a declared default, or default(T). The setter first
 * checks the value against the minimum and maximum, then writes either the group or the user level
 * depending on UsingMode. The constructors only choose which flags, default value, limits and
 * cobranding option reach the base class. Every stored value passes through TryCast before it is
 * cast, so a value stored under a different type is logged and skipped rather than thrown on.
 */
namespace Elteno.Dxp.Framework.Preferences
{
	using System;
	using log4net;
	using static Elteno.Dxp.Framework.ApplicationModel.DedicatedThreadAccessible;
	using Elteno.Dxp.Framework.Properties;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents an easily accessible preference property object that can be 
	/// registered in the system to be persisted during the lifetime of the 
	/// program.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Use this class when you want to store/persist your extension's settings during the lifetime of the 
	/// analysis or over several analyses. The actual saving/loading is done automatically by the 
	/// framework. 
	/// </para>
	/// <para>
	/// If the same preference is saved using several scopes (user, group, global) the 
	/// framework will determine which one to use according to the following preference cascade:
	/// Group-&gt;User-&gt;Global level. This is useful when saving extension
	/// settings on several levels. For instance, you can provide defaults on the global or group
	/// level, but users can override the settings with their own preference.
	/// </para>
	/// <para>If you like you may save custom settings for another application, for
	/// instance, like this:
	/// </para>
	/// <para>
	/// 1) Create the preference property object for your extension. This is normally done in the static 
	/// constructor of the extension class:
	/// </para>
	/// <code>
	/// public static readonly PreferenceProperty&lt;bool&gt; EnableVectorGraphics = new PreferenceProperty&lt;bool&gt;("EnableVectorGraphics", "1.0", PreferencePersistenceScope.Administrator, PreferenceUsage.Automatic, true);
	/// </code>
	/// <para>
	/// 2) Install the preference object in the framework. This is typically done in the 
	/// OnLoad method of your extension's entry point class:
	/// </para>
	/// <code>
	/// protected override void OnLoad() {
	///		WindowsPresentationToolkit.Preferences.PreferenceProperty&lt;bool&gt;.TryInstall(WindowsPresentationToolkit.EnableVectorGraphics);
	/// }
	/// </code>
	/// <para>
	/// 3) Read the value at runtime:
	/// </para>
	/// <code>
	/// if (WindowsPresentationToolKit.EnableVectorGraphics.Value) {
	///		// Do something
	/// }
	/// </code>
	/// <para>
	/// See the "Preferences howto" help topic for an example of a plugin that makes use 
	/// of this class.
	/// </para>
	/// </remarks>
	[ApiVersion("2.0")]
	public sealed class PreferenceProperty<T> : PreferencePropertyBase
	{
        /// <summary>
        /// Each closed generic type gets its own copy of this static field. All of them ask for the
        /// logger of PreferencePropertyBase, so every PreferenceProperty&lt;T&gt; logs under that
        /// one category whatever T is.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(PreferencePropertyBase));

        /// <summary>
        /// A delegate to calculate a default vaule.
        /// </summary>
        [ApiVersion("2.0")]
        public delegate T DefaultValueCalculatorCallback();

		/// <summary>
		/// Only the constructors that take a DefaultValueCalculatorCallback set this; otherwise it
		/// stays null. When it is set, the getter calls it on every read that falls through to the
		/// defaults, and never caches the result.
		/// </summary>
		private readonly DefaultValueCalculatorCallback defaultValueCalculator;

		/// <summary>
		/// Gets or sets the typed preference value.
		/// </summary>
		/// <remarks>
		/// Note that changes done here will not be saved to the server until the Value/Dirty property 
		/// of the preferences object is changed.
		/// </remarks>
		[ApiVersion("2.0")]
		public new T Value
		{
			[ApiVersion("2.0")]
			get
			{
				// The whole lookup is one delegate handed to ExecuteDedicatedThreadOperation, so
				// the level checks and the fallback run in a single call rather than as separate
				// operations.
				return ExecuteDedicatedThreadOperation<T>(delegate()
				{
					// In Administration mode only the group level counts; user, cobranding and
					// default values are all ignored. A missing or wrong-typed group value yields
					// default(T), for example 0 for int or null for a reference type, never the
					// declared default value.
					if (this.UsingMode == PreferencePropertyUsingMode.Administration)
					{
						// TryCast accepts null, so a group value that is present but null goes
						// through the cast; for a reference type T the result is null.
						if (HasGroupValue && TryCast(GroupValue))
						{
							return (T)GroupValue;
						}
						else
						{
							return default(T);
						}
					}
					// Outside Administration mode the search order is user, group, cobranding,
					// calculator, declared default, and finally default(T). A wrong-typed value at
					// one level does not stop the search. For example, with T int, a user value
					// stored as the string "5" fails TryCast, an error is logged, and a group
					// value of 3 is returned.
					if (HasUserValue && TryCast(UserValue))
					{
						return (T)UserValue;
					}
					else if (HasGroupValue && TryCast(GroupValue))
					{
						return (T)GroupValue;
					}
					else if (this.CanHaveCobrandingValue && this.CobrandingValue != null && TryCast(CobrandingValue))
					{
						return (T)CobrandingValue;
					}
					else
					{
						// The calculator is checked before HasDefaultValue for a reason. The
						// calculator constructors pass true for has-default but null as the value,
						// so without this check the getter would cast that null.
						if (defaultValueCalculator != null)
						{
							try
							{
								// The calculator runs on every read that reaches this point, so
								// one whose result varies gives different values on successive
								// reads.
								return defaultValueCalculator();
							}
							catch (Exception ex)
							{
								if (log.IsErrorEnabled)
								{
									log.Error(Localization.FormatInvariant("Default value delegate calculator for Preference property {0} threw exception.", this.Name), ex);
								}
								// The exception is logged and then rethrown with its original
								// stack. A failing calculator therefore makes the Value getter
								// throw; it does not fall back to DefaultValue or default(T).
								throw;
							}
						}
						// This is reached only when no calculator is set. With the defaultValue
						// constructors the default was checked to be non-null, so the cast returns
						// that stored default.
						if (HasDefaultValue)
						{
							return (T)DefaultValue;
						}
						// This applies to properties built without any default, such as through
						// the four-argument constructor. An int property with nothing stored reads
						// 0 here.
						return default(T);
					}
				});
			}

			[ApiVersion("2.0")]
			set
			{
				ExecuteDedicatedThreadOperation(delegate()
				{
					// Both limit checks run before any level is written. An out-of-range value
					// throws ArgumentException, its message reports the Minimum or Maximum that
					// was broken, and the stored values stay unchanged. How unset limits compare
					// is decided inside the two Is… helpers, not here.
					if (!IsValueGreaterOrEqualToMinimum(value))
					{
						throw new ArgumentException(Localization.Format(Resources.PreferencePropertyMinimumValueExceeded, Minimum));
					}
					if (!IsValueLessThanOrEqualToMaximum(value))
					{
						throw new ArgumentException(Localization.Format(Resources.PreferencePropertyMaximumValueExceeded, Maximum));
					}
					// Writes follow the same split as reads: Administration mode writes the group
					// level, and any other mode writes the user level. For example, in normal
					// mode, setting 10 stores a user value, and the next read returns 10 ahead of
					// any group value.
					if (this.UsingMode == PreferencePropertyUsingMode.Administration)
					{
						SetGroupValue(value);
					}
					else
					{
						UserValue = value;
					}
				});
			}
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class.
		/// </summary>
		/// <param name="name">
		/// The human readable name of the property. The name is used in the server admin 
		/// UI to display the preference setting, and also to store the preference setting using 
		/// the file persister in Web Player.
		/// This name must also be unique within this extension.
		/// </param>
		/// <param name="version">
		/// A string used to indicate the version of this particular preference, if something changes
		/// in the way preferences are stored. For instance, if you change it from storing a long to an int
		/// from version 1 to 2, you should change it here as well and make sure to read old values the users 
		/// may have made. This is done by making sure to instantiate PreferenceProperty using 
		/// the same name but with the old version.
		/// </param>
		/// <param name="persistenceScope">
		/// controls who will have permission to store/edit these preferences (for instance 
		/// users or administrators). Users who do not have permission to store a preference value will 
		/// still read the preference value if it is stored by a privileged user.
		/// If a preference property with another version, indicating users+admins, already has been installed,
		/// this parameter has no effect on the install since that would imply writing the value.
		/// </param>
		/// <param name="usage">
		/// Whether the preference using the PreferenceProperty object should be administratable,
		/// automatic, or both. An administratable preference will show up in the administration tool.
		/// An automatically saved preference will be saved by the system if use does the common thing
		/// for that kind of preference.
		/// A plugin will typically use just one of them, for instance Administratable.
		/// Plugins should not use PreferenceUsage.Both since that combination is likely to be removed
		/// in the future.
		/// </param>
		[ApiVersion("2.0")]
		public PreferenceProperty(string name, string version,  PreferencePersistenceScope persistenceScope, PreferenceUsage usage)
			: 
			base(typeof(T), name, version, persistenceScope, usage, false, null, false)
		{
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class with the default usage,
		/// <see cref="PreferenceUsage.SingleUser"/>, and no default value.
		/// </summary>
		public PreferenceProperty(string name, string version, PreferencePersistenceScope persistenceScope)
			: this(name, version, persistenceScope, PreferenceUsage.SingleUser)
		{
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class, kept on the server with the default
		/// usage, <see cref="PreferenceUsage.SingleUser"/>, whose default value is calculated by the delegate.
		/// </summary>
		public PreferenceProperty(string name, string version, DefaultValueCalculatorCallback defaultValueCalculator)
			: this(name, version, PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, defaultValueCalculator)
		{
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class with ability to provide a default value.
		/// </summary>
		/// <param name="name">
		/// The human readable name of the property. The name is used in the server admin 
		/// UI to display the preference setting, and also to store the preference setting using 
		/// the file persister in Web Player.
		/// This name must also be unique within this extension.
		/// </param>
		/// <param name="version">
		/// A string used to indicate the version of this particular preference, if something changes
		/// in the way preferences are stored. For instance, if you change it from storing a long to an int
		/// from version 1 to 2, you should change it here as well and make sure to read old values the users 
		/// may have made. This is done by making sure to instantiate PreferenceProperty using 
		/// the same name but with the old version.
		/// </param>
		/// <param name="persistenceScope">
		/// Controls who will have permission to store/edit these preferences (for instance users or administrators). 
		/// Users who do not have permission to store a preference value will still read the preference value if it is 
		/// stored by a privileged user.
		/// If a preference property with another version, indicating users+admins, already has been installed,
		/// this parameter has no effect on the install since that would imply writing the value.
		/// </param>
		/// <param name="usage">
		/// Whether the preference using the PreferenceProperty object should be administratable,
		/// automatic, or both. An administratable preference will show up in the administration tool.
		/// An automatically saved preference will be saved by the system if use does the common thing
		/// for that kind of preference.
		/// A plugin will typically use just one of them, for instance Administratable.
		/// Plugins should not use PreferenceUsage.Both since that combination is likely to be removed
		/// in the future.
		/// </param>
		/// <param name="defaultValue">
		/// A preset value that this preference property will have. The value is used when reading the value
		/// and no other value is stored. I.e. You will always have a value when reading (when using strong typed version).
		/// </param>
		[ApiVersion("2.0")]
		public PreferenceProperty(string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, T defaultValue)
			:
			base(typeof(T), name, version, persistenceScope, usage, true, defaultValue, false)
		{
			// The base constructor has already received the default by the time this check runs. A
			// non-null default keeps the getter's cast of DefaultValue from returning null on the
			// fallback path.
			Robustness.ValidateArgumentNotNull("defaultValue", defaultValue);
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class with ability to provide a default value.
		/// </summary>
		/// <param name="name">
		/// The human readable name of the property. The name is used in the server admin 
		/// UI to display the preference setting, and also to store the preference setting using 
		/// the file persister in Web Player.
		/// This name must also be unique within this extension.
		/// </param>
		/// <param name="version">
		/// A string used to indicate the version of this particular preference, if something changes
		/// in the way preferences are stored. For instance, if you change it from storing a long to an int
		/// from version 1 to 2, you should change it here as well and make sure to read old values the users 
		/// may have made. This is done by making sure to instantiate PreferenceProperty using 
		/// the same name but with the old version.
		/// </param>
		/// <param name="persistenceScope">
		/// Controls who will have permission to store/edit these preferences (for instance users or administrators). 
		/// Users who do not have permission to store a preference value will still read the preference value if it is 
		/// stored by a privileged user.
		/// If a preference property with another version, indicating users+admins, already has been installed,
		/// this parameter has no effect on the install since that would imply writing the value.
		/// </param>
		/// <param name="usage">
		/// Whether the preference using the PreferenceProperty object should be administratable,
		/// automatic, or both. An administratable preference will show up in the administration tool.
		/// An automatically saved preference will be saved by the system if use does the common thing
		/// for that kind of preference.
		/// A plugin will typically use just one of them, for instance Administratable.
		/// Plugins should not use PreferenceUsage.Both since that combination is likely to be removed
		/// in the future.
		/// </param>
		/// <param name="defaultValueCalculator">
		/// A delegate to calculate a default value.
		/// </param>
		[ApiVersion("2.0")]
		public PreferenceProperty(string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, DefaultValueCalculatorCallback defaultValueCalculator)
			:
			base(typeof(T), name, version, persistenceScope, usage, true, null, false)
		{
			// The base was told a default exists but was given no value, so the getter depends on
			// this delegate to supply it; a null delegate is rejected here.
			Robustness.ValidateArgumentNotNull("defaultValueCalculator", defaultValueCalculator);
			// Assigned only after the base constructor has finished; the field is readonly, so the
			// calculator cannot be swapped later.
			this.defaultValueCalculator = defaultValueCalculator;
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class.
		/// </summary>
		/// <param name="name">
		/// The human readable name of the property. The name is used in the server admin 
		/// UI to display the preference setting, and also to store the preference setting using 
		/// the file persister in Web Player.
		/// This name must also be unique within this extension.
		/// </param>
		/// <param name="version">
		/// A string used to indicate the version of this particular preference, if something changes
		/// in the way preferences are stored. For instance, if you change it from storing a long to an int
		/// from version 1 to 2, you should change it here as well and make sure to read old values the users 
		/// may have made. This is done by making sure to instantiate PreferenceProperty using 
		/// the same name but with the old version.
		/// </param>
		/// <param name="persistenceScope">
		/// Controls who will have permission to store/edit these preferences (for instance users or administrators). 
		/// Users who do not have permission to store a preference value will still read the preference value if it is 
		/// stored by a privileged user.
		/// If a preference property with another version, indicating users+admins, already has been installed,
		/// this parameter has no effect on the install since that would imply writing the value.
		/// </param>
		/// <param name="usage">
		/// Whether the preference using the PreferenceProperty object should be administratable,
		/// automatic, or both. An administratable preference will show up in the administration tool.
		/// An automatically saved preference will be saved by the system if use does the common thing
		/// for that kind of preference.
		/// A plugin will typically use just one of them, for instance Administratable.
		/// Plugins should not use PreferenceUsage.Both since that combination is likely to be removed
		/// in the future.
		/// </param>
		/// <param name="minimum">
		/// Minimum value. Used for reporting a suitable error message if setting the value fails the minimum tests.
		/// </param>
		/// <param name="maximum">
		/// Maximum value. Used for reporting a suitable error message if setting the value fails the maximum tests.
		/// </param>
		[ApiVersion("2.0")]
		public PreferenceProperty(string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, T minimum, T maximum)
			:
			base(typeof(T), name, version, persistenceScope, usage, false, null, minimum, maximum)
		{
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class.
		/// </summary>
		/// <param name="name">
		/// The human readable name of the property. The name is used in the server admin 
		/// UI to display the preference setting, and also to store the preference setting using 
		/// the file persister in Web Player.
		/// This name must also be unique within this extension.
		/// </param>
		/// <param name="version">
		/// A string used to indicate the version of this particular preference, if something changes
		/// in the way preferences are stored. For instance, if you change it from storing a long to an int
		/// from version 1 to 2, you should change it here as well and make sure to read old values the users 
		/// may have made. This is done by making sure to instantiate PreferenceProperty using 
		/// the same name but with the old version.
		/// </param>
		/// <param name="persistenceScope">
		/// Controls who will have permission to store/edit these preferences (for instance users or administrators). 
		/// Users who do not have permission to store a preference value will still read the preference value if it is 
		/// stored by a privileged user.
		/// If a preference property with another version, indicating users+admins, already has been installed,
		/// this parameter has no effect on the install since that would imply writing the value.
		/// </param>
		/// <param name="usage">
		/// Whether the preference using the PreferenceProperty object should be administratable,
		/// automatic, or both. An administratable preference will show up in the administration tool.
		/// An automatically saved preference will be saved by the system if use does the common thing
		/// for that kind of preference.
		/// A plugin will typically use just one of them, for instance Administratable.
		/// Plugins should not use PreferenceUsage.Both since that combination is likely to be removed
		/// in the future.
		/// </param>
		/// <param name="defaultValue">
		/// A preset value that this preference property will have. The value is used when reading the value
		/// and no other value is stored. I.e. You will always have a value when reading (when using strong typed version).
		/// </param>
		/// <param name="minimum">
		/// Minimum value. Used for reporting a suitable error message if setting the value fails the minimum tests.
		/// </param>
		/// <param name="maximum">
		/// Maximum value. Used for reporting a suitable error message if setting the value fails the maximum tests.
		/// </param>
		[ApiVersion("2.0")]
		public PreferenceProperty(string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, T defaultValue, T minimum, T maximum)
			:
			base(typeof(T), name, version, persistenceScope, usage, true, defaultValue, minimum, maximum)
		{
			// Same rule as the other defaultValue constructors: the limits go to the base, and
			// only the default is checked for null here.
			Robustness.ValidateArgumentNotNull("defaultValue", defaultValue);
		}

		/// <summary>
		/// Creates a new instance of the PreferenceProperty class.
		/// </summary>
		/// <param name="name">
		/// The human readable name of the property. The name is used in the server admin 
		/// UI to display the preference setting, and also to store the preference setting using 
		/// the file persister in Web Player.
		/// This name must also be unique within this extension.
		/// </param>
		/// <param name="version">
		/// A string used to indicate the version of this particular preference, if something changes
		/// in the way preferences are stored. For instance, if you change it from storing a long to an int
		/// from version 1 to 2, you should change it here as well and make sure to read old values the users 
		/// may have made. This is done by making sure to instantiate PreferenceProperty using 
		/// the same name but with the old version.
		/// </param>
		/// <param name="persistenceScope">
		/// Controls who will have permission to store/edit these preferences (for instance users or administrators). 
		/// Users who do not have permission to store a preference value will still read the preference value if it is 
		/// stored by a privileged user.
		/// If a preference property with another version, indicating users+admins, already has been installed,
		/// this parameter has no effect on the install since that would imply writing the value.
		/// </param>
		/// <param name="usage">
		/// Whether the preference using the PreferenceProperty object should be administratable,
		/// automatic, or both. An administratable preference will show up in the administration tool.
		/// An automatically saved preference will be saved by the system if use does the common thing
		/// for that kind of preference.
		/// A plugin will typically use just one of them, for instance Administratable.
		/// Plugins should not use PreferenceUsage.Both since that combination is likely to be removed
		/// in the future.
		/// </param>
		/// <param name="defaultValueCalculator">
		/// A delegate to calculate a default value.
		/// </param>
		/// <param name="minimum">
		/// Minimum value. Used for reporting a suitable error message if setting the value fails the minimum tests.
		/// </param>
		/// <param name="maximum">
		/// Maximum value. Used for reporting a suitable error message if setting the value fails the maximum tests.
		/// </param>
		[ApiVersion("2.0")]
		public PreferenceProperty(string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, DefaultValueCalculatorCallback defaultValueCalculator, T minimum, T maximum)
			:
			base(typeof(T), name, version, persistenceScope, usage, true, null, minimum, maximum)
		{
			// The calculator carries the default exactly as in the limit-free calculator
			// constructor, so it must be non-null here too.
			Robustness.ValidateArgumentNotNull("defaultValueCalculator", defaultValueCalculator);
			this.defaultValueCalculator = defaultValueCalculator;
		}

		/// <summary>
		/// Internal and the only constructor shown that forwards a cobranding flag. This is the
		/// only way a property can reach the cobranding step of the getter's search.
		/// </summary>
		internal PreferenceProperty(string name, string version, PreferencePersistenceScope persistenceScope, PreferenceUsage usage, T defaultValue, bool canHaveCobrandingValue)
			:
			base(typeof(T), name, version, persistenceScope, usage, true, defaultValue, canHaveCobrandingValue)
		{
			// A non-null default is required as in the public overloads, so a property that allows
			// cobranding still has a value to fall back on when no cobranding value is stored.
			Robustness.ValidateArgumentNotNull("defaultValue", defaultValue);
		}

		/// <summary>
		/// Indicate that the preference property value was changed.
		/// </summary>
		/// <remarks>
		/// Calling this method makes the preference property mark itself Dirty, 
		/// letting the preferences system know it should update the value on the
		/// server. This method should be called by a plugin if the preference
		/// value is mutated, for example using StoreObject.
		/// </remarks>
		[ApiVersion("2.0")]
		public void OnValueChanged()
		{
			// Dirty is set only in Administration mode; in any other mode this call has no effect
			// in the shown code.
			ExecuteDedicatedThreadOperation(delegate()
			{
				if (this.UsingMode == PreferencePropertyUsingMode.Administration)
				{
					Dirty = true;
				}
			});
		}

		/// <summary>
		/// Checks each stored value before the getter casts it. It returns false on a type
		/// mismatch, which sends the getter on to the next level. The test uses IsAssignableFrom on
		/// the runtime type, so a subclass of T passes but numeric widening does not. For example,
		/// a boxed Int32 with T long fails, is logged, and is skipped.
		/// </summary>
		private bool TryCast(object value)
		{
			if (value == null)
			{
				// Null counts as castable, so a stored null is returned through the cast instead
				// of being skipped. The cobranding branch adds its own null check for that reason.
				return true;
			}
			if (!typeof(T).IsAssignableFrom(value.GetType()))
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Localization.FormatInvariant("Preference property {0}. Unable to cast object of type {1} to object of type {2}. This is probably caused by a changed preference property type for which the version number has not been increased.",
						this.Name, value.GetType(), typeof(T)));
				}
				// The failure is logged at error level only when that level is enabled, but false
				// is returned either way, so the getter's search order does not depend on the
				// logging setup.
				return false;
			}
			return true;
		}
	}
}
