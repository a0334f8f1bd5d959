using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// Identifies a type of an item (a visualization, a filter, a calculation, ...). The
	/// identifier is known by its <see cref="Name"/>: two identifiers with the same name are
	/// equal. The display name and description are for the user and may follow the locale.
	/// </summary>
	[ApiVersion("2.0")]
	[Serializable]
	[PersistenceVersion(2, 0)]
	public class TypeIdentifier : ISerializable
	{
		private const string SerializationKeyName = "Name";
		private const string SerializationKeyDisplayName = "DisplayName";
		private const string SerializationKeyDescription = "Description";

		private readonly string name;

		private readonly string displayName;

		private readonly string description;

		/// <summary>
		/// Set only for identifiers whose display name and description follow the locale; they
		/// are not serialized, the current text is.
		/// </summary>
		[NonSerialized]
		private readonly Func<string> displayNameGetter;

		[NonSerialized]
		private readonly Func<string> descriptionGetter;

		/// <summary>
		/// Creates a type identifier.
		/// </summary>
		/// <param name="name">The full name of the type.</param>
		/// <param name="displayName">The display name of the type.</param>
		/// <param name="description">The description of the type.</param>
		[DoNotUseOutsideAssembly]
		internal TypeIdentifier(string name, string displayName, string description)
		{
			this.name = name;
			this.displayName = displayName;
			this.description = description;
		}

		private TypeIdentifier(string name, Func<string> displayNameGetter, Func<string> descriptionGetter)
		{
			this.name = name;
			this.displayNameGetter = displayNameGetter;
			this.descriptionGetter = descriptionGetter;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected TypeIdentifier(SerializationInfo info, StreamingContext context)
		{
			this.name = info.GetString(SerializationKeyName);
			this.displayName = info.GetString(SerializationKeyDisplayName);
			this.description = info.GetString(SerializationKeyDescription);
		}

		/// <summary>
		/// Gets the full name of the type. The name identifies the type.
		/// </summary>
		public string Name
		{
			[ApiVersion("2.0")]
			get { return this.name; }
		}

		/// <summary>
		/// Gets the display name of the type.
		/// </summary>
		public string DisplayName
		{
			[ApiVersion("2.0")]
			get { return this.displayNameGetter != null ? this.displayNameGetter() : this.displayName; }
		}

		/// <summary>
		/// Gets the description of the type.
		/// </summary>
		public string Description
		{
			[ApiVersion("2.0")]
			get { return this.descriptionGetter != null ? this.descriptionGetter() : this.description; }
		}

		/// <summary>
		/// Creates a type identifier whose display name and description are read through the
		/// getters each time, so they follow the current locale.
		/// </summary>
		internal static TypeIdentifier CreateTypeIdentifierWithLocaleSensitiveResources(string name, Func<string> displayNameGetter, Func<string> descriptionGetter)
		{
			return new TypeIdentifier(name, displayNameGetter, descriptionGetter);
		}

		/// <summary>
		/// Two type identifiers are equal when they have the same name.
		/// </summary>
		[ApiVersion("2.0")]
		public override bool Equals(object obj)
		{
			TypeIdentifier other = obj as TypeIdentifier;
			return other != null && string.Equals(this.name, other.name, StringComparison.Ordinal);
		}

		/// <summary>
		/// Gets a hash code from the name.
		/// </summary>
		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			return this.name == null ? 0 : StringComparer.Ordinal.GetHashCode(this.name);
		}

		/// <summary>
		/// Returns the name.
		/// </summary>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return this.name;
		}

		/// <summary>
		/// Tells whether two type identifiers have the same name.
		/// </summary>
		[ApiVersion("2.0")]
		public static bool operator ==(TypeIdentifier left, TypeIdentifier right)
		{
			return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
		}

		/// <summary>
		/// Tells whether two type identifiers have different names.
		/// </summary>
		[ApiVersion("2.0")]
		public static bool operator !=(TypeIdentifier left, TypeIdentifier right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Writes the name, and the display name and description as they read now.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			this.GetObjectData(info, context);
		}

		/// <summary>
		/// Writes the name, and the display name and description as they read now.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(SerializationKeyName, this.name);
			info.AddValue(SerializationKeyDisplayName, this.DisplayName);
			info.AddValue(SerializationKeyDescription, this.Description);
		}
	}
}
