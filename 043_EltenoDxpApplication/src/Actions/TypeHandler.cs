using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Abstract class to derive from when defining a new value type.
	/// </summary>
	[Serializable]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(60, 0)]
	abstract class TypeHandler : ISerializable
	{
		/// <summary>
		/// Returns false with a user-facing message when the value breaks the handler's
		/// constraints; a value of the wrong runtime type throws instead.
		/// </summary>
		internal abstract bool ValidateValue(object value, out string userErrorMessage);

		internal abstract PrimitiveParameterType ParameterType { get; }

		/// <summary>
		/// Gets a string array consisting of all the allowed values as strings.
		/// </summary>
		/// <returns>An array containing all possible values.</returns>
		internal abstract string[] LocalizedEnumEntries { get; }

		internal abstract Dto.EnumEntry[] EnumEntriesForDropDown { get; }

		internal abstract bool HasEnums { get; }

		/// <summary>
		/// Constructor for derived classes.
		/// </summary>
		protected TypeHandler()
		{
		}

		#region Persistence methods.

		/// <command type="persistence">
		/// All deriving classes need to implement this constructor.
		/// Type is serializable.
		/// </command>
		/// <summary>
		/// Persistence constructor.
		/// </summary>
		/// <param name="info">A serialization info.</param>
		/// <param name="context">A streaming context.</param>
		protected TypeHandler(SerializationInfo info, StreamingContext context)
		{
		}

		/// <command type="persistence">
		/// Type is serialized to be able to add new value handlers.
		/// </command>
		/// <summary>
		/// Enables the persistence mechanism to get object data from this instance.
		/// </summary>
		/// <param name="info">A SerializationInfo that will receive the object data.</param>
		/// <param name="context">A StreamingContext.</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		#endregion
		
		/// <summary>
		/// Builds a handler with no constraints and no enum for each type, used when a stored input
		/// predates handlers. Returns null for any other type.
		/// </summary>
		public static TypeHandler Create(PrimitiveParameterType primitiveParameterType)
		{
			switch (primitiveParameterType)
			{
				case PrimitiveParameterType.Number:
					// The widest double range with both ends inclusive, so every number passes the
					// range check.
					return new NumberTypeHandler(double.MaxValue, false, double.MinValue, false, null);
				case PrimitiveParameterType.Boolean:
					return new BoolTypeHandler(null);
				case PrimitiveParameterType.Integer:
					return new IntegerTypeHandler(int.MaxValue, int.MinValue, null);
				case PrimitiveParameterType.String:
					// Lengths from 0 to int.MaxValue, so any string length passes the length
					// check.
					return new StringTypeHandler(int.MaxValue, 0, null);
				default:
					return null;
			}
		}
	}

	/// <summary>
	/// TypeHandler for a specific type.
	/// </summary>
	/// <typeparam name="T">The type for which the handler manages constraints.</typeparam>
	[Serializable]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(60, 0)]
	abstract class TypeHandler<T> : TypeHandler
	{
		/// <summary>
		/// An immutable HashSet containing all possible values for the handler. Default is null.
		/// Accessible through <see cref="EnumEntries"/>.
		/// </summary>
		private readonly HashSet<T> enumEntries;

		/// <summary>
		/// Formats the value into a string.
		/// </summary>
		/// <param name="value">The value to format.</param>
		/// <returns>A string representing the value.</returns>
		protected abstract string ValueFormatter(T value);

		/// <summary>
		/// Custom type validation to be implemented by any derivative handler.
		/// </summary>
		/// <param name="value">The value to validate.</param>
		/// <param name="userErrorMessage">The error message if invalid.</param>
		/// <returns>True of value is valid, else false.</returns>
		protected abstract bool TypeValidation(T value, out string userErrorMessage);

		/// <summary>
		/// Base constructor.
		/// </summary>
		/// <param name="enumEntries">A HashSet containing all possible values. Null if no enum.</param>
		protected TypeHandler(HashSet<T> enumEntries)
			: base()
		{
			this.enumEntries = enumEntries;
		}

		#region Persistence methods.

		/// <command type="persistence">
		///   Persistence constructor.
		/// </command>
		/// <summary>
		/// Persistence constructor.
		/// </summary>
		/// <param name="info">A serialization info.</param>
		/// <param name="context">A streaming context.</param>
		protected TypeHandler(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.enumEntries = info.GetValue<HashSet<T>>("EnumEntries");
		}

		#endregion

		internal override string[] LocalizedEnumEntries =>
			this.EnumEntries?.Select(this.ValueFormatter).ToArray();

		/// <summary>
		/// A null entry set means no enum, and then every value passes.
		/// </summary>
		private bool EnumValidation(T value, out string userErrorMessage)
		{
			if (this.enumEntries != null && !this.enumEntries.Contains(value))
			{
				userErrorMessage = Localization.FormatInvariant(Resources.ValueInput_ValueIsNotEnum,
					this.ValueFormatter(value), string.Join(", ", this.LocalizedEnumEntries));
				return false;
			}

			userErrorMessage = null;
			return true;
		}

		/// <summary>
		/// Only an exact instance of T passes here, with no numeric widening, so an int given to a
		/// double handler throws unless a derived class overrides this.
		/// </summary>
		protected virtual T Convert(object value)
		{
			if (value is T v)
			{
				return v;
			}

			throw ExceptionHelper.InvalidOperation("Not possible to cast {0} to type {1}.", value, typeof(T));
		}

		/// <summary>
		/// The type check runs before the enum check, so when both fail the message reports the
		/// type error.
		/// </summary>
		internal sealed override bool ValidateValue(object value, out string userErrorMessage)
		{
			var v = this.Convert(value);

			if (!this.TypeValidation(v, out userErrorMessage) ||
			    !this.EnumValidation(v, out userErrorMessage))
			{
				return false;
			}

			userErrorMessage = null;
			return true;
		}

		/// <summary>
		/// Each entry is marked with whether it passes the handler's own constraints, so an entry
		/// that lies outside the limits still appears but shows as invalid.
		/// </summary>
		internal override Dto.EnumEntry[] EnumEntriesForDropDown => this.EnumEntries?.Select(entry =>
			new Dto.EnumEntry(this.ValueFormatter(entry), this.ValidateValue(entry, out string _))).ToArray();

		internal sealed override bool HasEnums => this.EnumEntries != null;

		#region Persistence methods.

		/// <command type="persistence">
		///   Type serialized to be able to add new value handlers.
		/// </command>
		/// <summary>
		/// Enables the persistence mechanism to get object data from this instance.
		/// </summary>
		/// <param name="info">A SerializationInfo that will receive the object data.</param>
		/// <param name="context">A StreamingContext.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("EnumEntries", this.enumEntries);
		}

		#endregion
		
		protected HashSet<T> EnumEntries => this.enumEntries;

		/// <summary>
		/// Entries are compared in the set's enumeration order, so two sets holding the same values
		/// can compare unequal if they were built in a different order.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is TypeHandler<T> otherHandler))
			{
				return false;
			}

			if (this.enumEntries == null || otherHandler.enumEntries == null)
			{
				return this.enumEntries == otherHandler.enumEntries;
			}

			return this.enumEntries.SequenceEqual(otherHandler.enumEntries);
		}

		public override int GetHashCode()
		{
			int hashCode = 0;
			if (this.enumEntries == null)
			{
				return hashCode;
			}

			foreach (T value in this.enumEntries)
			{
				// Order-dependent combining; for example, entries whose hashes are 5 then 7 give 5
				// then 137*5+5+7 = 697.
				hashCode += 137 * hashCode + value.GetHashCode();
			}

			return hashCode;
		}
	}
}
