/*
 * Event data for a change to a preference value. It carries the object's identifier and the value
 * before and after the change, typed by the generic parameter T. Only code in the same assembly
 * can create it, through the internal constructor. The constructor writes the three values once
 * into readonly fields, and the public getters return them, so handlers all see the same values
 * for the whole event.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Provides data for the property value changed event.
	/// </summary>
	/// <remarks>
	/// An instance of the PreferenceObjectNotifyChangeEvent class is passed as an argument
	/// when raising a property value changed event on a preference object.
	/// </remarks>
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.Excluded, ActionModCapability.Read, "Events cannot be used in scripts.")]
	public sealed class PreferenceObjectValueChangedEventArgs<T> : EventArgs
	{
		private readonly T oldValue;
		private readonly T newValue;
		private readonly PreferenceObjectIdentifier id;
		
		[ApiVersion("2.0")]
		public T OldValue
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.InternalOnly, ActionModCapability.Read)]
			get
			{
				// The field already has type T, so this cast converts nothing and cannot fail at
				// run time.
				return (T)oldValue;
			}
		}

		[ApiVersion("2.0")]
		public T NewValue
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.InternalOnly, ActionModCapability.Read)]
			get
			{
				return (T)newValue;
			}
		}

		[ApiVersion("2.0")]
		public PreferenceObjectIdentifier Id
		{
			[ApiVersion("2.0")]
			[ActionModsApi("2.0", ActionModsApproval.InternalOnly, ActionModCapability.Read)]
			get
			{
				return id;
			}
		}

		/// <summary>
		/// Creates an instance of the PreferenceObjectValueChangedEventArgs class.
		/// </summary>
		/// <param name="id">The id of object changed.</param>
		/// <param name="oldValue">The old value of the property changed.</param>
		/// <param name="newValue">The new value of the property.</param>
		[DoNotUseOutsideAssembly]
		internal PreferenceObjectValueChangedEventArgs(PreferenceObjectIdentifier id, T oldValue, T newValue)
		{
			// No argument is checked here, so whatever the raiser passes, null included where the
			// types allow it, reaches handlers unchanged.
			this.id = id;
			this.oldValue = oldValue;
			this.newValue = newValue;
		}
	}
}
