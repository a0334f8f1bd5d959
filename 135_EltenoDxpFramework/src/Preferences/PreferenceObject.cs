using System;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// A preference object is a simple loose framework independent serializable object that serves as a preference. 
	/// When the framework will need to communicate this object with the client, the object will be serialized and sent to the client. 
	/// The object will then be deserialized and created on the client side. Everytime a modification will be done to the preference 
	/// object the object will be serialized and sent over the network to other clients that subscribe to that type of preference object.
	/// </summary>
	/// <typeparam name="T">The type of the object that represents the preference.</typeparam>
	/// <version version="1.0">Initial version</version>
	[Serializable]
    [PersistenceVersion(1, 0)]
	[ApiVersion("2.0")]
    public sealed class PreferenceObject<T> : DedicatedThreadAccessible
	{
		private readonly PreferenceObjectIdentifier id;
		private T ojbValue;
		private bool isReadOnly;
		private bool isApplicationDefault;
		private readonly bool isDefault;
		private EventHandler<PreferenceObjectValueChangedEventArgs<T>> valueChanged;

		/// <summary>
		/// Initializes a new instance of <see cref="PreferenceObject{T}" />.
		/// </summary>
		/// <exception cref="NotSupportedException">If T is not serializable.</exception>
		/// <exception cref="ArgumentNullException">If <c>value = null</c>.</exception>
		/// <param name="id">The identifier that must be unique for its class.</param>
		/// <param name="value">Sets the default value. Must not be <c>null</c>.</param>
		/// <version version="1.0">Initial version</version>
		[ApiVersion("2.0")]
        public PreferenceObject(PreferenceObjectIdentifier id, T value)
			: base(CurrentThreadSynchronisationToken)
		{
			// Checked before the null check, so a non-serializable T fails even when value is
			// null.
			if (!typeof(T).IsSerializable)
			{
				throw new NotSupportedException(Localization.Format("The type of the preference object {0} must be Serializable.", id.Name));
			}

			Robustness.ValidateArgumentNotNull("value", value);

			this.ojbValue = value;
			this.id = id; 
			this.isReadOnly = false;
			this.isApplicationDefault = false;
		}

		/// <summary>
		/// Initializes a new instance of <see cref="PreferenceObject{T}" />.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="value">The value.</param>
		/// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
		/// <param name="isDefault">if set to <c>true</c> [is default].</param>
		[DoNotUseOutsideAssembly]
		internal PreferenceObject(PreferenceObjectIdentifier id, T value, bool isReadOnly, bool isDefault)
			: base(CurrentThreadSynchronisationToken)
		{
			this.ojbValue = value;
            this.id = id;
			this.isReadOnly = isReadOnly;
			this.isApplicationDefault = false;
            this.isDefault = isDefault;
        }

        /// <summary>
		/// Gets a value indicating the value of this preference object has been set or
		/// is taken from its default value.
		/// </summary>
		[ApiVersion("2.0")]
        public bool IsDefault
        {
            get { return this.isDefault; }
        }

        /// <summary>
		/// Gets the identifier for this <see cref="PreferenceObject{T}" />.
		/// </summary>
		/// <value>The preference object identifier.</value>
		[ApiVersion("2.0")]
		public PreferenceObjectIdentifier Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// Occurs when value is changed.
		/// </summary>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.GuiThread, "Events cannot be used in scripts.")]
		public event EventHandler<PreferenceObjectValueChangedEventArgs<T>> ValueChanged
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.GuiThread, "Events cannot be used in scripts.")]
			add
			{
				ExecuteDedicatedThreadOperation(
					delegate
						{
							this.valueChanged += value;
						});
			}

			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.NotApproved, ActionModCapability.GuiThread, "Events cannot be used in scripts.")]
			remove
			{
				ExecuteDedicatedThreadOperation(
				delegate
				{
					this.valueChanged -= value;
				});
			}
		}

		/// <summary>
		/// Gets the value of this preference object.
		/// </summary>
		/// <version version="1.0">Initial version</version>
		[ApiVersion("2.0")]
		public T Value
		{
			get
			{
				return this.ExecuteDedicatedThreadOperation(() => this.ojbValue);
			}
			[ApiVersion("2.0")]
			set
			{
				this.ExecuteDedicatedThreadOperation(
					() =>
					{
						if (this.IsReadOnly)
						{
							throw new NotSupportedException(Localization.Format("Preference object {0} is read only.", this.Id.Name));
						}

						// Reads the old value through the property; this runs on the dedicated
						// thread inside the operation.
						T oldValue = this.Value;

						this.ojbValue = value;

						// When either the old or new value is null, no ValueChanged event is
						// raised even if the value did change.
						if (oldValue != null && value != null)
						{
							// Only trigger change event if old and new values differ.
							// We don't require value types to implement IEquals so the
							// value type must provide its own Equals comparison
							if (!oldValue.Equals(this.Value) && this.valueChanged != null)
							{
								PreferenceObjectValueChangedEventArgs<T> args =
									new PreferenceObjectValueChangedEventArgs<T>(this.id, oldValue, value);
								this.valueChanged(this, args);
							}
						}
					});
			}
		}

		/// <summary>
		/// Gets a value indicating whether this preference object is set to read-only.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsReadOnly
		{
			get
			{
				return this.ExecuteDedicatedThreadOperation(() => this.isReadOnly);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this preference object is the default value put in
		/// by the Elteno application.
		/// </summary>
		public bool IsApplicationDefault
		{
			[ApiVersion("2.0")]
			get
			{
				return this.ExecuteDedicatedThreadOperation(() => this.isApplicationDefault);
			}
			[DoNotUseOutsideAssembly]
			internal set
			{
				this.ExecuteDedicatedThreadOperation(
					() =>
						{
							this.isApplicationDefault = value;
							// Marking an object as application default also makes it read-only;
							// clearing the flag does not restore write access.
							if (this.IsApplicationDefault)
							{
								this.isReadOnly = true;
							}
						});
			}
		}
	}
}
