using System;
using System.Linq;

namespace Elteno.Dxp.Framework.Persistence
{
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class ExtensionAttribute : Attribute
	{
		private string name;

		/// <summary>
		/// Initializes a new non-null and non-empty instance of the ExtensionAttribute class
		/// </summary>
		/// <param name="name">Name of the stateless implementation.</param>
		public ExtensionAttribute(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Gets the name used to identify the implementation
		/// in certain information systems.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// Determines whether or not the supplied type is considered
		/// an extension implementation.
		/// </summary>
		/// <param name="type">An object representing the observed type</param>
		/// <returns>True if the supplied type is an extension, false if it is not.</returns>
		/// <remarks>
		/// The check that the type is an extension is based on the supplied
		/// type's custom attributes only.
		/// </remarks>
		internal static bool IsExtension(Type type)
		{
			// Only attributes declared on the type itself count; a subclass of an extension is not
			// an extension unless it carries its own attribute.
			return type.GetCustomAttributes(typeof(ExtensionAttribute), false).Length > 0;
		}

		/// <summary>
		/// Gets the name used to identify an implementation
		/// in certain information systems.
		/// </summary>
		/// <returns>The name of the implementation if available, null if not.</returns>
		internal static string ExtensionName(Type type)
		{
			ExtensionAttribute[] attributes = (ExtensionAttribute[])type.GetCustomAttributes(typeof(ExtensionAttribute), false);
			// Null is returned both when the attribute is absent and when it appears more than
			// once.
			if (attributes.Length == 1)
				return attributes[0].Name;
			return null;
		}

		/// <summary>
		/// Walks up the base class chain and returns the nearest ancestor marked as an extension
		/// base, or null when none is found. The type itself is never tested, only its ancestors.
		/// </summary>
		internal static Type GetExtensionBase(Type type)
		{
			Type baseType = type.BaseType;
			if (baseType != null)
			{
				if (ExtensionBaseAttribute.IsExtensionBase(baseType))
				{
					return baseType;
				}
				else
				{
					return GetExtensionBase(baseType);
				}
			}
			else
			{
				return null;
			}
		}
	}


	/// <summary>
	/// The class that an extension must inherit from.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class ExtensionBaseAttribute : Attribute
	{
		/// <summary>
		/// The interface of the class that an extension can stand in for.
		/// </summary>
		private Type standInType;

		/// <summary>
		/// Construct a new non-null ExtensionBaseAttribute object with the supplied
		/// stand in interface.
		/// </summary>
		/// <param name="standInType">
		/// Type of class that an extension
		/// can stand in for.
		/// </param>
		public ExtensionBaseAttribute(Type standInType)
		{
			this.standInType = standInType;
		}

		/// <summary>
		/// Gets the type of class that an extension derived from this class
		/// can stand in for.
		/// </summary>
		public Type StandInType
		{
			get
			{
				return this.standInType;
			}
		}

		/// <summary>
		/// Determines if the supplied type is an extension base, that is,
		/// if it has the ExtensionBaseAttribute free attribute.
		/// </summary>
		/// <param name="type">Base class for an extension.</param>
		/// <returns>True if the supplied type is an extension base, false if it is not.</returns>
		internal static bool IsExtensionBase(Type type)
		{
			return type.GetCustomAttributes(typeof(ExtensionBaseAttribute), false).Length > 0;
		}

		internal static Type GetStandIn(Type extensionBase)
		{
			ExtensionBaseAttribute[] attributes = (ExtensionBaseAttribute[])extensionBase.GetCustomAttributes(typeof(ExtensionBaseAttribute), false);
			if (attributes.Length == 1)
			{
				return attributes[0].standInType;
			}
			else if (attributes.Length == 0)
			{
				throw new ArgumentException("The specified type is not an extension base.");
			}
			else
			{
				throw new ArgumentException("The extension base does not have a unique stand in class.");
			}
		}
	}
}
